/*
 * Builds a write request that carries a 16-byte serial number in a payload allocated up front. The
 * getter decodes the request buffer, so it reads back the value that the setter stored.
 */
namespace SSMXProtocol
{
    public class SerialNumberSetMsg : SSXMsg
    {
        public const int SERIAL_NUMBER_LENGTH = 16;

        public SerialNumberSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 20;
            // This sub-ID differs from the 255 that the read request uses for the same message ID.
            RequestPacket.Payload.MsgSubID = 165;
            // Byte TWO is 0xA5

            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[SERIAL_NUMBER_LENGTH];
        }

        /// <summary>
        /// The getter returns null only if the buffer has been replaced by one that is not 16 bytes
        /// long.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (RequestPacket.Payload == null ||
                    RequestPacket.Payload.Data == null ||
                    RequestPacket.Payload.Data.Length != SERIAL_NUMBER_LENGTH)
                {
                    return null;
                }
                return CreateString(RequestPacket.Payload.Data, 0, SERIAL_NUMBER_LENGTH);
            }
            set
            {
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, SERIAL_NUMBER_LENGTH, value);
            }
        }
    }
}
