/*
 * Z3 read request for message 221, sub-ID 0. Unlike the other engineering reads, it sends a
 * two-byte payload.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngHistogramGetMsg : SSXMsg
    {
        private const int numRangeBins = 80;
        public EngHistogramGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 221;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            // Both request bytes start at zero, and nothing in this class changes them.
            this.RequestPacket.Payload.Data = new byte[2];
            AddedTimeout = 200;
        }
    }
}
