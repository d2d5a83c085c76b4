namespace SSMXProtocol
{
    /// <summary>
    /// Obtains the current set state of the global push.
    /// </summary>
    public class GlobalPushGetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GlobalPushGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 13;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// When enabled, the SmartSensor outputs all streaming data over the 
        /// RS-485 port whenever the global push is sent.
        /// </summary>
        public bool GlobalPushState
        {
            get
            {
                // The result is true only for a one-byte reply holding exactly 1. Any other value
                // or length, or missing data, reads as false.
                if ((this.ResponsePacket.Payload != null) &&
                     (this.ResponsePacket.Payload.Data != null) &&
                     (this.ResponsePacket.Payload.Data.Length == 1) &&
                     (this.ResponsePacket.Payload.Data[0] == 1))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
