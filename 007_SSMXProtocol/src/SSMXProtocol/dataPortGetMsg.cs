namespace SSMXProtocol
{
    /// <summary>
    /// Gets the data port's current state.
    /// </summary>
    public class DataPortGetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DataPortGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 22;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// For SmartSensors, holds the RS-485 port's push configuration.
        /// </summary>
        public PushCfg DataPort
        {
            get
            {
                // Anything other than exactly one data byte counts as an invalid reply and yields
                // PushCfg.undefined.
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length != 1 ) )
                {
                    return PushCfg.undefined;
                }

                // The byte is cast straight to PushCfg. A value with no named member is returned
                // as is.
                return (PushCfg)this.ResponsePacket.Payload.Data[0];
            }
        }
    }
}
