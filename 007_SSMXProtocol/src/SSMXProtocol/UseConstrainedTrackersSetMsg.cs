namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the current value of Use Constrained Trackers.  You can only write with this message type, if you wish to read Use
    /// Constrained Trackers use UseConstrainedTrackersGetMsg.
    /// </summary>
    public class UseConstrainedTrackersSetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 1 byte array.
        /// </summary>
        public UseConstrainedTrackersSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 41;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // The setter writes into this single byte and relies on the buffer already existing.
            RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// On write, sets use constrained trackers true or false.
        /// </summary>
        public bool UseConstrainedTrackers
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length != 1)
                    return false;
                // Any nonzero byte counts as true here, but the setter only ever writes 0 or 1.
                return (RequestPacket.Payload.Data[0] != 0);
            }
            set
            {
                // True is always stored as 1, so the value that goes out is either 0 or 1.
                if (value == false)
                    RequestPacket.Payload.Data[0] = 0;
                else
                    RequestPacket.Payload.Data[0] = 1;
            }
        }
    }
}
