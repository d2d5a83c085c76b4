namespace SSMXProtocol
{
    /// <summary>
    /// This message requsts the current state of the zeon loop
    /// outputs
    /// </summary>
    public class ContactClosureOutputStateRequestMsg : SSXMsg
    {
        /// <summary>
        /// Same sub-ID and access as OutputStateGetMsg, but MsgID 100 with IgnoreError set. No
        /// reply accessors are defined here.
        /// </summary>
        public ContactClosureOutputStateRequestMsg()
            :
            base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 100;
            RequestPacket.Payload.MsgSubID = (byte)0xff;
            RequestPacket.Payload.Access = AccessType.read;
            IgnoreError = true;
        }
    }
}
