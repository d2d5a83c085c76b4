/*
 * Builds a Z4 write request with a one-byte payload, which the Duration property reads and writes
 * directly.
 */
namespace SSMXProtocol
{
    public class Z4IdentifyRackCardsMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public Z4IdentifyRackCardsMsg()
            : base(Protocol.Z4)
        {
            RequestPacket.Payload.MsgID = 1;
            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[1]; 
        }

        public int Duration
        {
            get { return RequestPacket.Payload.Data[0]; }
            // Values above 255 keep only their low byte, so 300 is sent as 44.
            set { RequestPacket.Payload.Data[0] = (byte)value; }
        }
    }
}
