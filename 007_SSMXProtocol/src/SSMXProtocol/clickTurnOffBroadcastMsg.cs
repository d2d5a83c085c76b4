namespace SSMXProtocol
{
    /// <summary>
    /// This message is used to send a request to click to turn off its broadcast mode.
    /// </summary>
    public class ClickTurnOffBroadcastMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ClickTurnOffBroadcastMsg()
            : base(Protocol.Z2)
        {
            // No payload is set; the message ID alone makes up the request.
            this.RequestPacket.Payload.MsgID = 33;
        }
    }
}
