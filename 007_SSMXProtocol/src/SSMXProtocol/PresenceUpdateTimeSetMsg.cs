/*
 * Builds a write request for message 43 carrying one byte, the requested presence update time
 * divided by four, on the same scale as the read message.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class PresenceUpdateTimeSetMsg:SSXMsg
    {
        public PresenceUpdateTimeSetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 43; 
            this.RequestPacket.Payload.MsgSubID = 0xff; 
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[1];
        }

        public int PresenceUpdateTime
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length != 1)
                    return -1;
                return this.RequestPacket.Payload.Data[0] * 4;
            }
            set
            {
                // The division truncates, so only multiples of four survive: setting 10 stores 2,
                // and the getter then reports 8.
                this.RequestPacket.Payload.Data[0] = (byte)(value / 4.0f);
            }
        }     
    }
}
