namespace SSMXProtocol
{
    /// <summary>
    /// Class definition for setting the state of the outputs
    /// on a Zeon loop unit.
    /// </summary>
    public class ContactClosureOutputMsg:SSXMsg
    {
        public ContactClosureOutputMsg()
            :
            base(Protocol.Z4)
        {
            RequestPacket.Payload.MsgID = 0;
            // Byte 0 stays 0x01. Bytes 1 and 2 hold the two output bytes.
            RequestPacket.Payload.Data = new byte[3]{0x01,0x00,0x00};
        }

        public byte[] Output
        {
            // Returns a copy, so changing it does not change the request.
            get { return new byte[2] { RequestPacket.Payload.Data[1], RequestPacket.Payload.Data[2] };}
            set 
            { 
                // value needs at least two bytes. Any extra bytes are ignored.
                RequestPacket.Payload.Data[1] = value[0];
                RequestPacket.Payload.Data[2] = value[1];
            }
        }
    }
}
