/*
 * Reads message 25 and splits the four-byte reply into two 2-byte delay values, port 0 in bytes
 * 0–1 and port 1 in bytes 2–3, using the inherited CreateInt.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class ResponseDelayGetMsg:SSXMsg
    {
        public ResponseDelayGetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 25;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        public int Port0_Delay
        {
            get
            {
                // Any reply that is not exactly four bytes reports a delay of 0 for both ports, so
                // a 0 here may also mean a malformed reply.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length != 4)
                    return 0;
                return this.CreateInt(this.ResponsePacket.Payload.Data, 0, 2);
            }
        }

        public int Port1_Delay
        {
            get
            {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length != 4)
                    return 0;
                return this.CreateInt(this.ResponsePacket.Payload.Data, 2, 2);
            }
        }

    }

}
