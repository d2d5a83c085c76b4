/*
 * Z3 read request for message 196, sub-ID 255, whose reply carries a configuration mode in its
 * first two payload bytes.
 */
using Wx.libProtocol;

namespace SSMXProtocol
{
    // Message Class (Get) - DAQ configuration

    public class DAQConfigGetMsg : SSXMsg
    {
        public DAQConfigGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 196;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        public int ConfigMode
        {
            get
            {
                // With no payload or no data, the mode reads as 0 instead of failing.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                // Decodes the mode from payload bytes 0 and 1 using the base class helper.
                return CreateInt(this.ResponsePacket.Payload.Data, 0, 2);
            }
        }
    }
}
