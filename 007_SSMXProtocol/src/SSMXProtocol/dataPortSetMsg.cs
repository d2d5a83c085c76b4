namespace SSMXProtocol
{
    /// <summary>
    /// Sets the state of the data port.
    /// </summary>
    public class DataPortSetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DataPortSetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 22;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // One byte is allocated up front so the DataPort setter can write index 0 without
            // checks. It starts at 0 until set.
            this.RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// For SmartSensors, holds the RS-485 port's push configuration.
        /// </summary>
        public PushCfg DataPort
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 1 ) )
                {
                    return PushCfg.undefined;
                }

                return (PushCfg)this.RequestPacket.Payload.Data[0];
            }
            set
            {
                // The enum is cast to byte, so only its low 8 bits reach the request.
                this.RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
    }
}
