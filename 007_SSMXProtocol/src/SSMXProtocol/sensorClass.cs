namespace SSMXProtocol
{
    /// <summary>
    /// Configures the speed bin sizes for composite class mode.
    /// </summary>
    public class ChannelSpeedSetMsg : SSXMsg
    {
        /// <summary>
        /// Creates the message that sets the channel's speed objects.
        /// </summary>
        /// <param name="channel">
        /// Channel Number: 1-based, where
        /// 0 = All channels, byte 1 = channel 1, byte 4 = channel 4.
        /// </param>
        public ChannelSpeedSetMsg(int channel)
            : base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 46;      // General Channel Speed
            // The channel goes in the sub ID, where 0 addresses all channels. Only its low 8 bits
            // are kept.
            this.RequestPacket.Payload.MsgSubID = (byte)channel;
            this.RequestPacket.Payload.Access = AccessType.write;
            // There are two 2-byte fields: minimum speed at bytes 0-1 and maximum at bytes 2-3,
            // both written by StoreAs10Dot6.
            this.RequestPacket.Payload.Data = new byte[4];

            // Set defaults to -1.  Which counts as no change to this speed.
            StoreAs10Dot6(this.RequestPacket.Payload.Data, 0, 2, -1);
            StoreAs10Dot6(this.RequestPacket.Payload.Data, 2, 2, -1);
        }

        /// <summary>
        /// Lower limit to the speed bin.  Speeds lower than this will be ignored.
        /// 
        /// Default is -1, Which is no change.
        /// </summary> 
        public float MinSpeed
        {
            get
            {
                if ((this.RequestPacket.Payload != null) &&
                    (this.RequestPacket.Payload.Data != null) &&
                    (this.RequestPacket.Payload.Data.Length >= 2))
                {
                    // The minimum needs only 2 bytes, while MaxSpeed needs all 4.
                    return CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 0, 2);
                }

                // -1 is returned when data is missing or too short, the same value that means no
                // change.
                return -1;
            }
            set
            {
                // The setter writes straight into Data with no null or length check.
                StoreAs10Dot6(this.RequestPacket.Payload.Data, 0, 2, value);
            }
        }

        /// <summary>
        /// Upper limit to the speed bin.  Speeds higher than this will be ignored.
        /// 
        /// Default is -1, Which is no change.
        /// </summary> 
        public float MaxSpeed
        {
            get
            {
                if ((this.RequestPacket.Payload != null) &&
                    (this.RequestPacket.Payload.Data != null) &&
                    (this.RequestPacket.Payload.Data.Length >= 4))
                {
                    return CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 2, 2);
                }

                return -1;
            }
            set
            {
                StoreAs10Dot6(this.RequestPacket.Payload.Data, 2, 2, value);
            }
        }
    }
}
