/*
 * Builds a read request for message 43 and decodes the reply's single data byte as a presence
 * update time, scaled by four.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class PresenceUpdateTimeGetMsg:SSXMsg
    {
        public PresenceUpdateTimeGetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 43; 
            this.RequestPacket.Payload.MsgSubID = 0xff; 
            this.RequestPacket.Payload.Access = AccessType.read; 
        }

        public int PresenceUpdateTime
        {
            get
            {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length != 1)
                    return -1;
                // Returns -1 unless the reply holds exactly one byte; otherwise scales it, so a
                // byte of 5 yields 20.
                return this.ResponsePacket.Payload.Data[0] * 4;
            }
        }     
    }
}
