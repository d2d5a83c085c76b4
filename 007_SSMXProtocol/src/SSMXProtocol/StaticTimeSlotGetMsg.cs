/*
 * Reads the sensor's static time slot from a one-byte reply. A missing reply or a reply of another
 * length gives 0, which is the same value as slot 0.
 */
namespace SSMXProtocol
{
    public class StaticTimeSlotGetMsg : SSXMsg
    {
        public StaticTimeSlotGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 18;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        public int TimeSlot
        {
            get
            {
                if (ResponsePacket.Payload == null ||
                    ResponsePacket.Payload.Data == null ||
                    ResponsePacket.Payload.Data.Length != 1)
                {
                    return 0;
                }
                return ResponsePacket.Payload.Data[0];
            }
        }
    }
}
