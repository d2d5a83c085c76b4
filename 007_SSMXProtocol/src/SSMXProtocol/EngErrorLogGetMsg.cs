/*
 * Z3 read request for message 206, sub-ID 0, with AddedTimeout set to 200. The reply is not
 * decoded here.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngErrorLogGetMsg : SSXMsg
    {
        public EngErrorLogGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 206;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
    }
}
