/*
 * Builds a two-byte write request for the static time slot. TimeSlot reads and writes only the
 * second byte, and the first byte stays at the 0 it was allocated with.
 */
namespace SSMXProtocol
{
    public class StaticTimeSlotSetMsg : SSXMsg
    {
        public StaticTimeSlotSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 18;
            RequestPacket.Payload.MsgSubID = 255;

            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[2];
        }

        /// <summary>
        /// The getter returns 0 if the buffer has been replaced by one that is not two bytes long.
        /// </summary>
        public int TimeSlot
        {
            get
            {
                if (RequestPacket.Payload == null ||
                    RequestPacket.Payload.Data == null ||
                    RequestPacket.Payload.Data.Length != 2)
                {
                    return 0;
                }
                return RequestPacket.Payload.Data[1];
            }
            set
            {
                RequestPacket.Payload.Data[1] = (byte)value;
            }
        }
    }
}
