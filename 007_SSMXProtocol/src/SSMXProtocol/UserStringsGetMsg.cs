namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the user defined strings saved by the sensor.
    /// </summary>
    public class UserStringsGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public UserStringsGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 23;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
            // This allows extra time on top of the base timeout for this reply.
            AddedTimeout = 200;
        }

        /// <summary>
        /// Gets the Description string strored on the sensor.
        /// </summary>
        public string Description
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 158)
                    return null;
                // The 158-byte reply is laid out as Description at 0-63, Location at 64-127 and
                // ApproachName at 128-157 (64 + 64 + 30). Any other length makes all three return
                // null.
                return CreateString(ResponsePacket.Payload.Data, 0, 64);
            }
        }

        /// <summary>
        /// Gets the Location string strored on the sensor.
        /// </summary>
        public string Location
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 158)
                    return null;
                // Location occupies bytes 64 to 127.
                return CreateString(ResponsePacket.Payload.Data, 64, 64);
            }
        }

        /// <summary>
        /// Gets the Approach Name string strored on the sensor.
        /// </summary>
        public string ApproachName
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 158)
                    return null;
                // ApproachName occupies the last 30 bytes, 128 to 157.
                return CreateString(ResponsePacket.Payload.Data, 128, 30);
            }
        }
    }
}
