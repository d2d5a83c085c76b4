namespace SSMXProtocol
{
    /// <summary>
    /// This message requests the ghost tracks
    /// </summary>
    public class GhostTracksGetMsg : SSXMsg
    {
        public GhostTracksGetMsg()
            :
            base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 101;
            // The sub-ID here is 0x00, unlike the 0xff used by the other Z3 read requests in this
            // set.
            RequestPacket.Payload.MsgSubID = (byte)0x00;
            RequestPacket.Payload.Access = AccessType.read;
        }
    }

    
}
