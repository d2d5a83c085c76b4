/*
 * Z3 read request for message 230, sub-ID 0. The reply is not decoded here, and AddedTimeout is
 * set to 200.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngBrightClutterMsg : SSXMsg
    {
        public EngBrightClutterMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 230;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;

            AddedTimeout = 200;
        }
    }
}
