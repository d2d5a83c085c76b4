/*
 * Builds a write for message 25 with a four-byte payload, port 0's delay in bytes 0–1 and port 1's
 * in bytes 2–3, matching the read message's layout. The setters pack values with
 * StoreBytesToBuffer, and the getters read them back with CreateInt.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class ResponseDelaySetMsg:SSXMsg
    {
        public ResponseDelaySetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 25;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[4];
        }

        public int Port0_Delay
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length != 4)
                    return 0;
                return this.CreateInt(this.RequestPacket.Payload.Data, 0, 2);
            }
            set
            {
                // Writes bytes 0–1. The array the helper returns becomes the payload, and the
                // getters then expect it to be exactly four bytes long.
                this.RequestPacket.Payload.Data = this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 2, value);
            }
        }

        public int Port1_Delay
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length != 4)
                    return 0;
                return this.CreateInt(this.RequestPacket.Payload.Data, 2, 2);
            }
            set
            {
                this.RequestPacket.Payload.Data = this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 2, 2, value);
            }
        }


    }
}
