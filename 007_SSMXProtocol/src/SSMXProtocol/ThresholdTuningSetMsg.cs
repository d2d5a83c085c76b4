/*
 * Builds a write request that sets per-bin threshold values for one beam. The beam index goes in
 * the sub ID. The Bins setter packs a one-byte count followed by one byte per bin, and the getter
 * decodes those same request bytes.
 */
namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the threshold tuning for sensor. You can only write with this message type, if you 
    /// wish to read the threshold tuning use AlgorithmTuningDataGetMsg.
    /// </summary>
    public class ThresholdTuningSetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor takes the beam index.
        /// </summary>
        /// <param name="beam"></param>
        public ThresholdTuningSetMsg(int beam)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 14;
            RequestPacket.Payload.MsgSubID = (byte)beam;
            RequestPacket.Payload.Access = AccessType.write;
            AddedTimeout = 450;
        }
        public int[] Bins
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < 2)
                    return null;

                // The first data byte holds the bin count, and the bins follow from offset 1.
                int[] bins = new int[CreateInt(RequestPacket.Payload.Data, 0, 1)];

                int offset = 1;

                for (int i = 0; i < bins.Length; i++)
                {
                    int s = RequestPacket.Payload.Data[i + offset];
                    // Bytes 251 to 255 are read as -5 to -1, so 251 gives (256-251)*-1 = -5. Any
                    // result outside -5..40 is then clamped, so 200 reads back as 40.
                    if (s > 250 && s < 256)
                        s = (256 - s) * -1;

                    if (s < -5)
                        s = -5;
                    if (s > 40)
                        s = 40;
                    bins[i] = s;
                }
                return bins;
            }
            set
            {
                RequestPacket.Payload.Data = new byte[value.Length + 1];
                // Writes the bin count into the first byte, ahead of the bin values.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 1, value.Length);
                int offset = 1;
                for (int i = 0; i < value.Length; i++)
                {
                    int currentValue = value[i];
                    if (currentValue < -5)
                        currentValue = -5;
                    if (currentValue > 40)
                        currentValue = 40;
                    // Negative values are stored as their two's-complement byte, so -3 becomes
                    // 253, which the getter turns back into -3.
                    if (currentValue < 0)
                        currentValue = 256 + currentValue;
                    RequestPacket.Payload.Data[i + offset] = (byte)currentValue;
                }
            }
        }
    }
}
