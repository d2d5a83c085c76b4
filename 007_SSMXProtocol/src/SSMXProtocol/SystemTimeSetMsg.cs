/*
 * Builds a write request for the sensor's system time. The setter converts the timestamp to
 * universal time and stores its Long value as eight bytes. The getter rebuilds a Timestamp from
 * those eight bytes in the same way the read message does.
 */
using LorvoRa.Time;

namespace SSMXProtocol
{
    public class SystemTimeSetMsg : SSXMsg
    {
        public SystemTimeSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 14;
            RequestPacket.Payload.MsgSubID = 255;

            RequestPacket.Payload.Access = AccessType.write;
        }

        public Timestamp Timestamp
        {
            get
            {
                if (RequestPacket.Payload == null ||
                    RequestPacket.Payload.Data == null)
                {
                    return null;
                }
                byte[] data = new byte[8];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = RequestPacket.Payload.Data[i];
                }
                return new Timestamp(data, true);
            }
            set
            {
                // The conversion runs before storing, so the bytes sent are always the
                // universal-time value of the given timestamp.
                Timestamp localizedValue = value.ToUniversalTime();
                // StoreBytesToBuffer returns the buffer, which is assigned back to Data because
                // the constructor does not allocate one.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 8, localizedValue.Long);
            }
        }
    }
}
