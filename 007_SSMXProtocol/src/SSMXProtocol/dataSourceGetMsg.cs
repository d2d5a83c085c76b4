namespace SSMXProtocol
{
    /// <summary>
    /// Gets the sensor's data source.
    /// </summary>
    public class DataSourceGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DataSourceGetMsg()
            : base( Protocol.Z3 )
        {
            // This shares MsgID 26 and sub ID 255 with DataSourceSetMsg; only the access type
            // differs.
            this.RequestPacket.Payload.MsgID = 26;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Gets the state of the data source.
        /// </summary>
        public DataSource Source
        {
            get
            {
                // If this is not exactly 1 byte, it's an invalid response
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length != 1 ) )
                {
                    return DataSource.undefined;
                }

                // The byte is cast directly. A value with no matching DataSource member is
                // returned as is, not as undefined.
                return (DataSource)this.ResponsePacket.Payload.Data[0];
            }
        }
    }
}
