/*
 * Builds a data-less write of message 27, the counterpart of SelfTestResultsMsg's read, adding one
 * second to the reply timeout.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class SelfTestRunMsg:SSXMsg
    {
        public SelfTestRunMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 27;  
            this.RequestPacket.Payload.MsgSubID = 0xff;   
            this.RequestPacket.Payload.Access = AccessType.write; 
            this.AddedTimeout = this.AddedTimeout + 1000;  // 1 s
        }
    }

}
