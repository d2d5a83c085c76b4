using System;

namespace SSMXProtocol
{
    /// <summary>
    /// Represents the new dynamic time slot request ID mesages.
    /// These are used to assign expansive sets of discovery timeslots.
    /// </summary>
    public class DynamicTimeSlotRequestIDMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor for a new dynamic time slot message.
        /// </summary>
        public DynamicTimeSlotRequestIDMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 16;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
            // Byte 0 is the bytes mask and byte 1 the slot duration. Both start at 0 until their
            // setters run.
            this.RequestPacket.Payload.Data = new byte[2];
        }

        /// <summary>
        /// Gets or sets the current bytes mask; a value of 0xff represents 
        /// automatic byte mask generation.
        /// </summary>
        public byte BytesMask
        {
            get { return this.RequestPacket.Payload.Data[0]; }
            set { this.RequestPacket.Payload.Data[0] = value; }
        }

        /// <summary>
        /// Gets or sets the current time slot duration in milliseconds.
        /// </summary>
        public byte TimeSlotDuration
        {
            get { return this.RequestPacket.Payload.Data[1]; }
            set { this.RequestPacket.Payload.Data[1] = value; }
        }

        /// <summary>
        /// On a response, this method will get the sensor's new ID.
        /// The return value will be a non -negative integer (sensorID) on
        /// success, or 0 on failure.
        /// </summary>
        public int SensorID
        {
            get
            {
                if ((this.ResponsePacket.Payload == null) ||
                     (this.ResponsePacket.Payload.Data == null) ||
                     (this.ResponsePacket.Payload.Data.Length != 3))
                {
                    return 0;
                }

                // A valid reply is exactly three bytes, combined into one integer by CreateInt.
                // Any other length returns 0.
                return CreateInt(this.ResponsePacket.Payload.Data, 0, 3);
            }
        }

        /// <summary>
        /// Calculates the new discovery time period
        /// </summary>
        /// <param name="digitBitMask">The digit mask</param>
        /// <param name="timeSlotDurationMs">The duration of the timeslot</param>
        /// <returns>The time it takes for the message round trip</returns>
        public int CalculateDiscoveryPeriodMs(byte digitBitMask, byte timeSlotDurationMs)
        {
            int bitcount = 0;
            // This counts the set bits of the mask; each set bit multiplies the number of packets
            // by ten.
            for (int i = 0; i < 8; i++)
            {
                int bitPlace = 1 << i;
                if ((digitBitMask & bitPlace) != 0)
                {
                    bitcount++;
                }
            }

            // For example, mask 0x03 has two bits set, giving 10^2 = 100 packets; at 50 ms that is
            // 5000 ms. Mask 0 gives a single slot of the given duration.
            double numPackets = Math.Pow(10, bitcount);
            return (int)((numPackets) * timeSlotDurationMs);
        }
    }
}
