namespace SSMXProtocol
{
    /// <summary>
    /// Use this message to get the current status of the sensor.
    /// </summary>
    public class FailsafeStatusMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FailsafeStatusMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 28;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Holds the current status of the sensor.
        /// </summary>
        public int TestResults
        {
            get 
            {
                // Exactly one data byte is required. Any other reply returns 0, the same as a
                // genuine zero status.
                if ( ( this.ResponsePacket.Payload == null ) ||
                         ( this.ResponsePacket.Payload.Data == null ) ||
                         ( this.ResponsePacket.Payload.Data.Length != 1 ) )
                {
                    return 0;
                }

                // The byte widens to int, so results are 0-255.
                return this.ResponsePacket.Payload.Data[0];
            }
        }
    }
}
