/*
 * Builds a write for message 2 with no data, allowing five extra seconds for the reply.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class SaveToFlashMsg:SSXMsg
    {
        public SaveToFlashMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 2;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.AddedTimeout = 5000;   // 5 s
        }

    }

}
