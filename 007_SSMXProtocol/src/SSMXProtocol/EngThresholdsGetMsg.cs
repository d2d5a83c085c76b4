/*
 * Reads the 80 per-range-bin thresholds for one antenna with message 0xDB on the Z3 protocol; the
 * sub-id selects the antenna.
 */
namespace SSMXProtocol
{
    public class EngThresholdsGetMsg : SSXMsg
    {
        #region Constants

        private const int numRangeBins = 80;

        #endregion

        public EngThresholdsGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 0xDB;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }

        public float[] Thresholds
        {
            get
            {
                // Each bin is two reply bytes decoded by CreateFloatFrom10Dot6. A missing reply,
                // or one shorter than 160 bytes, yields 80 zeros.
                float[] values = new float[numRangeBins];

                if ((ResponsePacket.Payload.Data != null) && (ResponsePacket.Payload.Data.Length >= (numRangeBins * 2)))
                {
                    int index = 0;
                    for (int bin = 0; bin < numRangeBins; bin++)
                    {
                        values[bin] = (float)CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, index, 2);
                        index += 2;
                    }
                }

                return values;
            }
        }

        public int AntNumber
        {
            // Values are truncated to a byte; reads as 0 when there is no request payload.
            get { return (RequestPacket.Payload == null) ? 0 : RequestPacket.Payload.MsgSubID; }
            set { RequestPacket.Payload.MsgSubID = (byte)value; }
        }
    }
}
