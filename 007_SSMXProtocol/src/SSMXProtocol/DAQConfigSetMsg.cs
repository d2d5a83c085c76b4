/*
 * Write counterpart of the DAQ configuration read: it uses the same message 196 and sub-ID 255,
 * but the mode is kept in the first two bytes of the request payload.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    public class DAQConfigSetMsg : SSXMsg
    {
        public DAQConfigSetMsg() : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 196;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
        }
        public int ConfigMode
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null)
                {
                    return 0;
                }
                // Reads back whatever the setter stored, or 0 when no buffer exists.
                return CreateInt(this.RequestPacket.Payload.Data, 0, 2);
            }
            set
            {
                // The setter does nothing unless a data buffer of at least two bytes already
                // exists; this constructor does not allocate one, so a value assigned before Data
                // is set is dropped.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 2)
                {
                    StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 2, value);
                }
            }
        }
    }
}
