using LorvoRa;

namespace SSMXProtocol
{
    /// <summary>
    /// Builds a write for message 7 that carries the channel in one byte and allows two extra
    /// seconds for the reply.
    /// </summary>
    public class RadarChannelSetMsg:SSXMsg
    {
        public RadarChannelSetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 7;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[1];

            this.AddedTimeout = 2000;  // 2 s
        }

        public int Channel 
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null)
                    return 0;
                return this.RequestPacket.Payload.Data[0];
            }
            set
            {
                if (this.RequestPacket.Payload.Data == null)
                    this.RequestPacket.Payload.Data = new byte[1];
                // Only the low eight bits are kept, so 256 becomes 0 and 300 becomes 44; the
                // getter then returns the truncated value.
                this.RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

    }
}
