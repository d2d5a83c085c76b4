namespace SSMXProtocol
{
    /// <summary>
    /// Class for getting the SmartSensor's latest ID
    /// </summary>
    public class IDConfigurationGetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor for the get ID message.
        /// </summary>
        public IDConfigurationGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 0;
            // Unlike the other Z3 messages here, this one sets no sub ID.
            this.RequestPacket.Payload.Access = AccessType.read;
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
                // A valid reply is exactly 3 bytes. Otherwise the result is 0, which cannot be
                // told apart from sensor ID 0.
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length != 3 ) )
                {
                    return 0;
                }

                return CreateInt( this.ResponsePacket.Payload.Data, 0, 3 );
            }
        }

    }
}
