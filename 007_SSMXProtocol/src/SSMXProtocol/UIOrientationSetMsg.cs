namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the current orientation that sensor is set to 
    /// orientation
    /// 2 = reversed
    /// 1 = normal
    /// </summary>
    public class UIOrientationSetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 4 byte array.
        /// </summary>
        public UIOrientationSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 21;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // The buffer is 4 bytes to match the exact length the getter demands. A different
            // length would make the getter return 0.
            RequestPacket.Payload.Data = new byte[4];
        }

        /// <summary>
        /// Reversed = 2, Normal = 1
        /// </summary>
        public int Orientation
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length != 4)
                    return 0;
                return CreateInt(RequestPacket.Payload.Data, 0, 4);
            }
            set
            {
                // StoreBytesToBuffer returns the buffer, which is assigned back to Data.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 4, value);
            }
        }
    }
}
