namespace SSMXProtocol
{
    /// <summary>
    /// This message is used to send a request to click to turn on its broadcast mode.
    /// In broadcast mode, click will spit out its data once per second.
    /// </summary>
    public class ClickTurnOnBroadcastMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="mode">
        /// Mode filter to set the packet broadcast selection.  ClickTurnOffBroadcastMsg to stop the output.
        /// 0 = output 80-bit sensor state message every second
        /// 1 = output 384-bit BCU message every second
        /// 2 = output 144-bit counts message every second
        /// 3 = output 208-bit detector message every second
        /// </param>
        public ClickTurnOnBroadcastMsg( byte mode )
            : base( Protocol.Z2 )
        {
            this.RequestPacket.Payload.MsgID = 32;
            this.RequestPacket.Payload.Data = new byte[1];
            // The mode byte is sent exactly as given, with no range check. Values outside the 0-3
            // listed above reach the click unchanged.
            this.RequestPacket.Payload.Data[0] = mode;
        }
    }
}
