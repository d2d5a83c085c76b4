/*
 * Reads message 42 and reports the reply's single byte as a boolean queue-forming flag.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class QueueFormingGetMsg:SSXMsg
    {
        public QueueFormingGetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 42; 
            this.RequestPacket.Payload.MsgSubID = 0xff; 
            this.RequestPacket.Payload.Access = AccessType.read; 
        }

        public bool QueueForming
        {
            get
            {
                // Any reply that is not exactly one byte yields false; otherwise any nonzero byte
                // counts as true.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length != 1)
                    return false;
                return this.ResponsePacket.Payload.Data[0] != 0;
            }
        }     
    }
}
