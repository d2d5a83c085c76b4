namespace SSMXProtocol
{
    /// <summary>
    /// Sets the sensor's data source.
    /// </summary>
    public class DataSourceSetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DataSourceSetMsg()
            : base( Protocol.Z3 )
        {
            // The same ID and sub ID as DataSourceGetMsg are used; write access makes this the
            // set.
            this.RequestPacket.Payload.MsgID = 26;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;

            // Increase the time interval between packets so the sensor has enough time to swap 
            // the fpga configuration.
            this.AddedTimeout = 2000;

            // One byte is allocated here so the Source setter can index 0 directly. It holds 0
            // until Source is assigned.
            this.RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// Sets the state of the data source.
        /// </summary>
        public DataSource Source
        {
            get
            {
                // If this is not exactly 1 byte, it's an invalid request
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 1 ) )
                {
                    return DataSource.undefined;
                }

                return (DataSource)this.RequestPacket.Payload.Data[0];
            }
            set
            {
                // Only the low 8 bits of the enum value are stored.
                this.RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
    }
}
