namespace SSMXProtocol
{
    /// <summary>
    /// Issues a command to all the cards in the SmartSensor rack
    /// to flash their alert lights.
    /// </summary>
    public class IdentifyRackCardsMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public IdentifyRackCardsMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 30;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The one-byte buffer starts at 0, the value that turns flashing lights off.
            this.RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// Set this variable in seconds to specify the amount of time that you
        /// the sensors to flash their LEDs.
        /// 0 = turns off light for cards that are currently flashing.
        /// </summary>
        public int Duration
        {
            get
            {
                return RequestPacket.Payload.Data[0];
            }
            set
            {
                // The cast keeps only the low 8 bits, so 300 seconds is sent as 44.
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
    }
}
