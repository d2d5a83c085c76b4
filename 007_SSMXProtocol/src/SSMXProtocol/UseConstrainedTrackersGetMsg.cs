namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the current value of Use Constrained Trackers.
    /// </summary>
    public class UseConstrainedTrackersGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public UseConstrainedTrackersGetMsg()
            : base(Protocol.Z3)
        {
            // This uses the same MsgID 41 as UseConstrainedTrackersSetMsg; only the access type
            // differs.
            RequestPacket.Payload.MsgID = 41;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// On read, returns whether or not sensor is using constrained trackers to track objects or unconstrained trackers.
        /// </summary>
        public bool UseConstrainedTrackers
        {
            // Exactly one data byte is expected. Any other length reads as false, the same as an
            // explicit 0.
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 1)
                    return false;

                //if the value is 0, it is false, all anything else is true
                return (ResponsePacket.Payload.Data[0] != 0);
            }
        }
    }
}
