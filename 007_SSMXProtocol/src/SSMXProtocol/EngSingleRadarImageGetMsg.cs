/*
 * Read request for message 0xE9 with sub-id 0x10 and 200 added to the timeout; unlike the messages
 * beside it, it derives from SSXPacket.
 */
namespace SSMXProtocol
{
    public class EngSingleRadarImageGetMsg : SSXPacket
    {
        public EngSingleRadarImageGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 0xE9;
            RequestPacket.Payload.MsgSubID = 0x10;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
    }
}
