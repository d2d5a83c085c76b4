/*
 * Reads a system pulse width. PulseType is stored as the request sub-ID, so setting it before
 * sending chooses which pulse is asked for. The first reply byte is read in tenths.
 */
namespace SSMXProtocol
{
    public class SystemPulseWidthGetMsg : SSXMsg
    {
        public SystemPulseWidthGetMsg():base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 29;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.read;
        }

        public SystemPulseWidthSubIds PulseType
        {
            get { return (SystemPulseWidthSubIds)RequestPacket.Payload.MsgSubID; }
            set { RequestPacket.Payload.MsgSubID = (byte)value; }
        }

        /// <summary>
        /// A reply byte of 25 gives 2.5. A missing payload or missing data gives 0.
        /// </summary>
        public double PulseWidth
        {
            get 
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                    return ResponsePacket.Payload.Data[0] / 10.0f;
                else return 0.0f;
            }
        }
    }
}
