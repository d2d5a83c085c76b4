/*
 * Sends a read for message 13 and interprets the first reply byte as an on/off flag.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class PushEnableDisableGetMsg:SSXMsg
    {
        public PushEnableDisableGetMsg()
            : base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 13;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        public bool Enabled
        {
            get
            {
                // A missing payload or data array reads as disabled; a first byte of 1 means
                // enabled, and 0 or any other value means disabled.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null)
                    return false;
                if (this.ResponsePacket.Payload.Data[0] == 1)
                    return true;
                else if (this.ResponsePacket.Payload.Data[0] == 0)
                    return false;

                return false;
            }
        }

    }

}
