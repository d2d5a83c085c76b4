namespace SSMXProtocol
{
    /// <summary>
    /// Restores the sensor's factory default settings.
    /// </summary>
    public class LoadFactoryDefaultsMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LoadFactoryDefaultsMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 3;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The reply wait is extended by 5000. No data is sent with this request.
            this.AddedTimeout = 5000;
        }
    }
}
