namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the current orientation that sensor is set to 
    /// orientation
    /// 2 = reversed
    /// 1 = normal
    /// </summary>
    public class UIOrientationGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public UIOrientationGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 21;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// On get, returns the integer of where the beam is pointed, Reversed = 2, Normal = 1.
        /// </summary>
        public int Orientation
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 4)
                    return 0;
                // All four data bytes are combined into a single int.
                return CreateInt(ResponsePacket.Payload.Data, 0, 4);
            }
        }
    }
}
