/*
 * Z3 write request for message 241, sub-ID 0, that carries one PushCfg byte in the request
 * payload.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class DiagnosticPushSetMsg : SSXMsg
    {
        public DiagnosticPushSetMsg() : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 241;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The one-byte buffer allocated here lets the setter write index 0 directly; it starts
            // at 0.
            this.RequestPacket.Payload.Data = new byte[1];
        }
        public PushCfg DiagnosticPush
        {
            get
            {
                if (this.RequestPacket.Payload == null || 
                    this.RequestPacket.Payload.Data == null || 
                    this.RequestPacket.Payload.Data.Length != 1)
                {
                    // Falls back to both_off if Data has been replaced with a buffer of another
                    // length.
                    return PushCfg.both_off;
                }
                return (PushCfg)this.RequestPacket.Payload.Data[0];
            }
            set
            {
                this.RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
    }
}
