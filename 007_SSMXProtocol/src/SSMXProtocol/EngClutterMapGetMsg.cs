/*
 * Z3 read request for message 228 whose reply is decoded into 80 per-range-bin values in 10.6
 * fixed point.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class EngClutterMapGetMsg : SSXMsg
    {
        private const int numRangeBins = 80;
        public EngClutterMapGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 228;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
        public float[] ClutterMap
        {
            get
            {
                float[] values = new float[numRangeBins];
                // Needs 80 two-byte values plus three more bytes, 163 in all; shorter or missing
                // data yields all zeros.
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= (numRangeBins * 2 + 3))
                {
                    int pos = 0;
                    for (int i = 0; i < numRangeBins; i++)
                    {
                        // Bin i is decoded from bytes 2i and 2i+1 by the base class's 10.6 helper,
                        // so the last bin reads bytes 158 and 159.
                        values[i] = (float)CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, pos, 2);
                        pos += 2;
                    }
                }
                return values;
            }
        }
    }
}
