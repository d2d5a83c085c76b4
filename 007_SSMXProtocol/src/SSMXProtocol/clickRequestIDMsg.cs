namespace SSMXProtocol
{
    /// <summary>
    /// This message is used to send a request ID message for a specific slot.
    /// </summary>
    public class ClickRequestIDMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="slot">Slot that we want to request the ID from.</param>
        public ClickRequestIDMsg( byte slot )
            : base( Protocol.Z2 )
        {
            this.RequestPacket.Payload.MsgID = 34;
            // The payload is one byte holding the slot. Slot reads and writes that same byte, so
            // the request always reflects the latest value.
            this.RequestPacket.Payload.Data = new byte[1];
            this.RequestPacket.Payload.Data[0] = slot;
        }

        /// <summary>
        /// Slot we want to request the ID from
        /// </summary>
        public byte Slot
        {
            get { return this.RequestPacket.Payload.Data[0]; }
            set { this.RequestPacket.Payload.Data[0] = value; }
        }

    }
}
