namespace SSMXProtocol
{
    /// <summary>
    /// Use this packet to check if the expansive module is present on this SmartSensor.
    /// </summary>
    public class ExpansionModuleIDGetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ExpansionModuleIDGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 8;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// If an expansion module is present, this will contain the expansion module type.
        /// Returns 255 when the response is invalid.
        /// </summary>
        public int ExpModuleType
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                     (ResponsePacket.Payload.Data == null) ||
                     (ResponsePacket.Payload.Data.Length != 1))
                {
                    // 0xff marks a reply that is not exactly one byte. A genuine reply byte of
                    // 0xff cannot be told apart from it.
                    return 0xff;
                }

                // The byte widens to int, so valid results are 0-255.
                return ResponsePacket.Payload.Data[0];
            }
        }
    }
}
