namespace SSMXProtocol
{
    /// <summary>
    /// Use this message to clear the static timeslot that the sensor has been requested for.
    /// The push server will no longer broadcast this static timeslot's data.
    /// 
    /// </summary>
    public class ClearStaticTimeSlotMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ClearStaticTimeSlotMsg()
            : base(Protocol.Z3)
        {
            // The message carries no data bytes. MsgID 19 with sub ID 255 and write access is the
            // whole request.
            this.Mode = MsgMode.send;
            this.RequestPacket.Payload.MsgID = 19;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
        }
    }
}
