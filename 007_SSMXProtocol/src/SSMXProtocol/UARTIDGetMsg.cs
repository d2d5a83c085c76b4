namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the ID for the UART visualizer is connected to.
    /// </summary>
    public class UARTIDGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public UARTIDGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 6;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Returns the port in string form, 0 is Port 1 and 1 is Port 2.
        /// </summary>
        public string CurrentID
        {
            get
            {
                // Only the first data byte is consulted.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return "Unknown";
                switch (ResponsePacket.Payload.Data[0])
                {
                    case (byte)0: return "Port 1";
                    case (byte)1: return "Port 2";
                    // Any value other than 0 or 1 maps to "Unknown", the same text used when there
                    // is no data.
                    default: return "Unknown";
                }
            }
        }

        /// <summary>
        /// Returns the raw port value, 0 is Port 1 and 1 is Port 2, or -1 if there is no data.
        /// </summary>
        public int CurrentIDValue
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return -1;
                // The byte is widened to int so that -1 can mark missing data; real values are 0
                // to 255.
                return ResponsePacket.Payload.Data[0];
            }
        }
    }
}
