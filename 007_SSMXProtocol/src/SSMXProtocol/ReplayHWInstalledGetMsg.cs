/*
 * Reads message 9 and reports from a one-byte reply whether the hardware is installed.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class ReplayHWInstalledGetMsg:SSXMsg
    {
        public ReplayHWInstalledGetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 9;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        public bool Installed
        {
            get
            {
                // Only a reply of exactly one byte equal to 1 counts as installed; a missing,
                // longer or different reply gives false.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length != 1)
                    return false;
                if (this.ResponsePacket.Payload.Data[0] == 1)
                    return true;
                else
                    return false;
            }
        }
    }
}
