/*
 * Builds a write for message 42 whose one-byte payload is 1 or 0; the getter decodes that request
 * byte back with the read message's rule that nonzero means true.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class QueueFormingSetMsg:SSXMsg
    {
        public QueueFormingSetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 42; 
            this.RequestPacket.Payload.MsgSubID = 0xff; 
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[1];
        }

        public bool QueueForming
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length != 1)
                    return false;
                return this.RequestPacket.Payload.Data[0] != 0;
            }
            set
            {
                // Writes into the buffer made by the constructor, so Data must still be a one-byte
                // array when this runs.
                if (value == false)
                    this.RequestPacket.Payload.Data[0] = 0;
                else
                    this.RequestPacket.Payload.Data[0] = 1;
            }
        }     
    }
}
