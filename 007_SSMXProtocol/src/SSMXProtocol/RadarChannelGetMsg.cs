/*
 * Reads message 7 and returns the first reply byte as the radar channel number, from 0 to 255.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class RadarChannelGetMsg:SSXMsg
    {
        public RadarChannelGetMsg()
            : base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 7;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        public int Channel
        {
            get
            {
                // A missing payload or data array reports channel 0.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null)
                    return 0;
                return this.ResponsePacket.Payload.Data[0];
            }
        }

    }

}
