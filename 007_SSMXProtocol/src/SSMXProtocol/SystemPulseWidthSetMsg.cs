/*
 * Builds a one-byte write request for a system pulse width. The sub-ID chooses the pulse type, and
 * the value is sent in tenths.
 */
namespace SSMXProtocol
{
    public class SystemPulseWidthSetMsg : SSXMsg
    {
        public SystemPulseWidthSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 29;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[1];
        }

        public SystemPulseWidthSubIds PulseType
        {
            get { return (SystemPulseWidthSubIds)RequestPacket.Payload.MsgSubID; }
            set { RequestPacket.Payload.MsgSubID = (byte)value; }
        }

        public double PulseWidth
        {
            get
            {
                return RequestPacket.Payload.Data[0] / 10.0f;
            }
            // Multiplies by ten and truncates, so 2.57 is sent as 25 and reads back as 2.5.
            set
            {
                RequestPacket.Payload.Data[0] = (byte)(value * 10.0);
            }
        }
    }
}
