namespace SSMXProtocol
{
    /// <summary>
    /// Get the measurement units.
    /// </summary>
    public class MeasurementUnitsGetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor for getting the measurement units.
        /// </summary>
        public MeasurementUnitsGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 33;
            // The sub ID is 0 here, not 255 as in most Z3 messages; MeasurementUnitsSetMsg uses
            // the same.
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Standard or metric measurements.
        /// </summary>
        public MeasurementUnits Units
        {
            get
            {
                // Missing or empty data falls back to Standard. Bytes after the first are ignored.
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length < 1 ) )
                {
                    return MeasurementUnits.Standard;
                }

                return (MeasurementUnits)this.ResponsePacket.Payload.Data[0];
            }
        }
    }
}
