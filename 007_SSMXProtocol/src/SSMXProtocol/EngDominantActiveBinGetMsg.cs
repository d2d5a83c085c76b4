/*
 * Z3 read request for message 235 whose reply gives one value for each of 80 range bins.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngDominantActiveBinGetMsg : SSXMsg
    {
        private const int numRangeBins = 80;
        public EngDominantActiveBinGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 235;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
        public int[] DominantActiveBin
        {
            get
            {
                int[] values = new int[numRangeBins];
                // Requires the same 163-byte minimum as the two-byte-per-bin messages, though only
                // the first 80 bytes are read.
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= (numRangeBins * 2 + 3))
                {
                    int pos = 0;
                    for (int i = 0; i < numRangeBins; i++)
                    {
                        // Each bin takes one unsigned byte, widened to an int from 0 to 255; for
                        // example, 0xFF becomes 255.
                        values[i] = ResponsePacket.Payload.Data[pos];
                        pos += 1;
                    }
                }
                return values;
            }
        }
    }
}
