/*
 * Sends a time-slot duration in a one-byte request and reads back a sensor ID from a three-byte
 * reply. It also computes the discovery period as the 16 slots multiplied by a slot duration.
 */
namespace SSMXProtocol
{
    public class StaticTimeSlotRequestIDMsg : SSXMsg
    {
        private const int _numTimeSlots = 16;

        public StaticTimeSlotRequestIDMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 17;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
            RequestPacket.Payload.Data = new byte[1];
        }

        public int NumTimeSlots
        {
            get { return _numTimeSlots; }
        }

        public byte TimeSlotDuration
        {
            get
            {
                // Reads the byte allocated in the constructor, so it is 0 until it is set.
                return RequestPacket.Payload.Data[0];
            }
            set
            {
                RequestPacket.Payload.Data[0] = value;
            }
        }

        /// <summary>
        /// A reply that is not exactly three bytes gives 0.
        /// </summary>
        public int SensorID
        {
            get
            {
                if (ResponsePacket.Payload == null ||
                    ResponsePacket.Payload.Data == null ||
                    ResponsePacket.Payload.Data.Length != 3)
                {
                    return 0;
                }
                return CreateInt(ResponsePacket.Payload.Data, 0, 3);
            }
        }

        /// <summary>
        /// Uses the argument rather than TimeSlotDuration: a 50 ms slot gives 16 × 50 = 800 ms.
        /// </summary>
        public int CalculateDiscoveryPeriodMs(byte timeSlotDurationMs)
        {
            return NumTimeSlots * timeSlotDurationMs;
        }
    }
}
