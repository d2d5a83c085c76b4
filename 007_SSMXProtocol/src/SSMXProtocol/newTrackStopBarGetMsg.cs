namespace SSMXProtocol
{
    /// <summary>
    /// Use this message to get the New Track Stop Bar Mode
    /// </summary>
    public class NewTrackStopBarGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public NewTrackStopBarGetMsg() : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 49;
            this.RequestPacket.Payload.MsgSubID = 255;
            // This shares MsgID 49 and sub ID 255 with NewTrackStopBarSetMsg; only the access type
            // differs.
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Gets the current state of New Track Stop Bar Mode
        /// </summary>
        public bool NewTrackStopBar
        {
            get
            {
                // If this is not exactly 1 byte, it's an invalid response
                if ((this.ResponsePacket.Payload == null) ||
                     (this.ResponsePacket.Payload.Data == null) ||
                     (this.ResponsePacket.Payload.Data.Length != 1))
                {
                    return false;
                }

                // Any nonzero byte reads as true, not just 1.
                return this.ResponsePacket.Payload.Data[0] != 0;
            }
        }
    }
}
