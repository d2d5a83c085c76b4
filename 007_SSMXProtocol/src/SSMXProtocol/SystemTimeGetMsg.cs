/*
 * Reads the sensor's system time: the first eight reply bytes are passed to the Timestamp
 * constructor. A missing payload or missing data gives null.
 */
using LorvoRa.Time;

namespace SSMXProtocol
{
    public class SystemTimeGetMsg : SSXMsg
    {
        public SystemTimeGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 14;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        public Timestamp Timestamp
        {
            get
            {
                if (ResponsePacket.Payload == null ||
                    ResponsePacket.Payload.Data == null)
                {
                    return null;
                }
                // Copies exactly eight bytes, so a reply shorter than eight bytes throws
                // IndexOutOfRangeException, and any bytes past the eighth are ignored.
                byte[] data = new byte[8];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = ResponsePacket.Payload.Data[i];
                }
                return new Timestamp(data, true);
            }
        }
    }
}
