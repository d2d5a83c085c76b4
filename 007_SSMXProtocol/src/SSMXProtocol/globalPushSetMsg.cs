namespace SSMXProtocol
{
    /// <summary>
    /// When the Global Push State is enabled, the SmartSensor outputs the data that
    /// has been placed in static timeslots over its RS-485 ports.
    /// No external messages are required (besides the global push state message).
    /// 
    /// The SmartSensor will push all of his static timeslot's data just once in response
    /// to a single Global Push Message.
    /// </summary>
    public class GlobalPushSetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GlobalPushSetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 13;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // Going through the setter allocates the one-byte buffer and writes 0. A new message
            // therefore requests the disabled state until changed.
            this.GlobalPushState = false;
        }

        /// <summary>
        /// When enabled, the SmartSensor outputs all streaming data over the 
        /// RS-485 port whenever the global push is sent.
        /// </summary>
        public bool GlobalPushState
        {
            get
            {
                if ((this.RequestPacket.Payload != null) &&
                     (this.RequestPacket.Payload.Data != null) &&
                     (this.RequestPacket.Payload.Data.Length == 1) &&
                     (this.RequestPacket.Payload.Data[0] == 1))
                {
                    return true;
                }

                return false;
            }

            set
            {
                // An existing buffer is kept as is. The getter reads true only while that buffer
                // is exactly one byte long.
                if (this.RequestPacket.Payload.Data == null)
                {
                    this.RequestPacket.Payload.Data = new byte[1];
                }

                // The byte is cleared first, so only 0 or 1 is ever written.
                this.RequestPacket.Payload.Data[0] = 0;
                if (value)
                {
                    this.RequestPacket.Payload.Data[0] = 1;
                }
            }
        }
    }
}
