namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the user defined strings saved by the sensor.
    /// </summary>
    public class UserStringsSetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 158 byte array.
        /// </summary>
        public UserStringsSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 23;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // Uses the same 158-byte layout as UserStringsGetMsg, whose getters accept only
            // exactly 158 bytes.
            RequestPacket.Payload.Data = new byte[158];
            // This allows extra time on top of the base timeout for the write.
            AddedTimeout = 300;
        }

        /// <summary>
        /// Stores the Description into the payload data to be sent.
        /// </summary>
        public string Description
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length != 158)
                    return null;
                return CreateString(RequestPacket.Payload.Data, 0, 64);
            }
            set
            {
                // The offset and length pairs 0/64, 64/64 and 128/30 must stay equal to those read
                // by UserStringsGetMsg.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 64, value);
            }
        }

        /// <summary>
        /// Stores the Location into the payload data to be sent.
        /// </summary>
        public string Location
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length != 158)
                    return null;
                return CreateString(RequestPacket.Payload.Data, 64, 64);
            }
            set
            {
                // Location goes in bytes 64 to 127.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 64, 64, value);
            }
        }

        /// <summary>
        /// Stores the Approach Name into the payload data that be sent.
        /// </summary>
        public string ApproachName
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length != 158)
                    return null;
                return CreateString(RequestPacket.Payload.Data, 128, 30);
            }
            set
            {
                // ApproachName goes in bytes 128 to 157.
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 128, 30, value);
            }
        }
    }
}
