/*
 * Read request for message 0xED, sub-id 0, on the Z3 protocol, with 200 added to the timeout.
 */
namespace SSMXProtocol
{
    public class EngSysTimeStampMsg : SSXMsg
    {
        public EngSysTimeStampMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 0xED;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
    }
}
