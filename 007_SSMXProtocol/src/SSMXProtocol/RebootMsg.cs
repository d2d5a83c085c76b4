/*
 * Builds a write for message 5 with no data and allows five extra seconds for the reply.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class RebootSensorMsg:SSXMsg
    {
        public RebootSensorMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 5;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.AddedTimeout = 5000;   // 5 s
        }

    }

}
