/*
 * Writes per-range-bin thresholds for one antenna with message 0xDB on the Z3 protocol, with 1000
 * added to the timeout. The sub-id stays 0xFF until AntNumber sets it.
 */
namespace SSMXProtocol
{
    public class EngThresholdsSetMsg : SSXMsg
    {
        public EngThresholdsSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 0xDB;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = AccessType.write;
            AddedTimeout = 1000;
        }

        public int AntNumber
        {
            get { return (RequestPacket.Payload == null) ? 0 : RequestPacket.Payload.MsgSubID; }
            set { RequestPacket.Payload.MsgSubID = (byte)value; }
        }

        public float[] Thresholds
        {
            get
            {
                float[] values = new float[80];

                // Decodes the stored request payload; it gives 80 zeros unless at least 160 bytes
                // were stored.
                if ((RequestPacket.Payload.Data != null) && (RequestPacket.Payload.Data.Length >= (80 * 2)))
                {
                    int index = 0;
                    for (int bin = 0; bin < 80; bin++)
                    {
                        values[bin] = (float)CreateFloatFrom10Dot6(RequestPacket.Payload.Data, index, 2);
                        index += 2;
                    }
                }

                return values;
            }
            set
            {
                // Stores two bytes per value for whatever array length is given, with no check for
                // 80 entries; a null array throws NullReferenceException.
                RequestPacket.Payload.Data = new byte[value.Length * 2];
                int index = 0;
                for (int bin = 0; bin < value.Length; bin++)
                {
                    StoreAs10Dot6(RequestPacket.Payload.Data, index, 2, value[bin]);
                    index += 2;
                }
            }
        }
    }
}
