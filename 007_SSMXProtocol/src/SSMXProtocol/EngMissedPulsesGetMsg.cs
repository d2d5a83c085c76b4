/*
 * Z3 read request for message 211, sub-ID 0. It keeps the default AddedTimeout and does not decode
 * the reply.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngMissedPulsesGetMsg : SSXMsg
    {
        public EngMissedPulsesGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 211;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
    }
}
