/*
 * Z3 read request for message 241, sub-ID 0, whose one-byte reply is a PushCfg setting.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    // Message Class (Get) - Diagnostic Push Get
    public class DiagnosticPushGetMsg : SSXMsg
    {
        public DiagnosticPushGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 241;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        public PushCfg DiagnosticPush
        {
            get
            {
                // A missing payload, or any data length other than exactly one byte, reads as
                // both_off.
                if (this.ResponsePacket.Payload == null ||
                    this.ResponsePacket.Payload.Data == null ||
                    this.ResponsePacket.Payload.Data.Length != 1)
                {
                    return PushCfg.both_off;
                }
                // The byte is cast straight to the enum, so a value with no named member passes
                // through unchanged.
                return (PushCfg)this.ResponsePacket.Payload.Data[0];
            }
        }
    }
}
