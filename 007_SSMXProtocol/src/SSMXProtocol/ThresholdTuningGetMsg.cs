/*
 * Requests threshold-tuning values for one beam, whose number is sent as the sub-ID. The reply's
 * first byte is a count, and each following byte is a signed value. Bins turns these bytes into an
 * array of ints clamped to the range -5 to 40.
 */
namespace SSMXProtocol
{
    public class ThresholdTuningGetMsg : SSXMsg
    {
        public ThresholdTuningGetMsg(int beam)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 14;
            RequestPacket.Payload.MsgSubID = (byte)beam;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }

        /// <summary>
        /// Returns null for a reply shorter than two bytes. A count larger than the bytes that
        /// follow makes the loop throw IndexOutOfRangeException.
        /// </summary>
        public int[] Bins
        {
            get
            {

                if (ResponsePacket.Payload == null ||
                    ResponsePacket.Payload.Data == null ||
                    ResponsePacket.Payload.Data.Length < 2)
                {
                    return null;
                }

                // The array length comes from the first reply byte, so a count of 0 gives an empty
                // array.
                int[] tmpVals = new int[CreateInt(ResponsePacket.Payload.Data, 0, 1)];
                int index = 1;

                for (int i = 0; i < tmpVals.Length; i++)
                {
                    int x = ResponsePacket.Payload.Data[i + index];

                    // Treats the byte as two's complement: 0xF0 (240) becomes (256 - 240) × -1 =
                    // -16, which is then clamped to -5.
                    if ((x & 0x80) == 0x80)
                    {
                        x = (256 - x) * -1;
                    }

                    if (x < -5)
                        x = -5;

                    if (x > 40)
                        x = 40;

                    tmpVals[i] = x;
                }

                return tmpVals;
            }
        }
    }
}
