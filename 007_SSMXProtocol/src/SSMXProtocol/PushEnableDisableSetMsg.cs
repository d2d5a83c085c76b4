/*
 * Builds a write request for message 13 with a one-byte payload holding 1 to enable or 0 to
 * disable; the getter reads that byte back from the request, not from a reply.
 */
using LorvoRa;
namespace SSMXProtocol
{
    public class PushEnableDisableSetMsg:SSXMsg
    {
        public PushEnableDisableSetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 13;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[1];
        }

        public bool Enabled
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null)
                    return false;
                if (this.RequestPacket.Payload.Data[0] == 1)
                    return true;
                else if (this.RequestPacket.Payload.Data[0] == 0)
                    return false;

                return false;
            }
            set
            {
                // Recreates the one-byte buffer if Data was cleared, so the setter always has a
                // slot to write into.
                if (this.RequestPacket.Payload.Data == null)
                    this.RequestPacket.Payload.Data = new byte[1];

                // Clears the byte first, so false stores 0 and only the true case overwrites it
                // with 1.
                this.RequestPacket.Payload.Data[0] = 0;
                if(value == true)
                    this.RequestPacket.Payload.Data[0] = 1;
            }
        }

    }

}
