/*
 * Requests the sensor's serial number and exposes it as a string read from a reply of exactly 16
 * bytes. A reply of any other length gives null.
 */
namespace SSMXProtocol
{
    public class SerialNumberGetMsg : SSXMsg
    {
        public const int SERIAL_NUMBER_LENGTH = 16;

        public SerialNumberGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 20;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
	    }

        public string SerialNumber
        {
            get
            {
                if (ResponsePacket.Payload == null ||
                    ResponsePacket.Payload.Data == null ||
                    ResponsePacket.Payload.Data.Length != SERIAL_NUMBER_LENGTH)
                {
                    return null;
                }
                return CreateString(ResponsePacket.Payload.Data, 0, SERIAL_NUMBER_LENGTH);
            }
            // Writes into the response buffer, which is the same buffer the getter reads.
            set
            {
                ResponsePacket.Payload.Data = StoreBytesToBuffer(ResponsePacket.Payload.Data, 0, SERIAL_NUMBER_LENGTH, value);
            }
        }
    }
}
