using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the time to wait for tracks to be lost.  You can only write with this message type, if you
    /// wish to read the washout time use WashoutTimeGetMsg.
    /// </summary>
    public class WashoutTimeSetMsg : SSXMsg
    {
        private bool _supports2ByteWashout;
        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 2 byte array. 2 byte arrays
        /// are used for washout time.
        /// </summary>
        public WashoutTimeSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 34;
            RequestPacket.Payload.MsgSubID = 2;
            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[2];
            // The default constructor always uses the two-byte form.
            _supports2ByteWashout = true;
        }

        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 2 byte array if DSP is current.
        /// If you are using this with an older DSP version, 1 byte arrays are used.
        /// </summary>
        public WashoutTimeSetMsg(DateTime dspVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 34;
            RequestPacket.Payload.MsgSubID = 2;
            RequestPacket.Payload.Access = AccessType.write;
            // DSP dates at or after SensorSupport.v201 use the two-byte form; older ones get a
            // single byte. The getter and setter branch on this flag, so it must match the buffer
            // size.
            _supports2ByteWashout = dspVersion >= SensorSupport.v201;
            if (_supports2ByteWashout)
                 RequestPacket.Payload.Data = new byte[2];
            else
                RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// Sets time in seconds for sensor to wait before considering a track to be lost.
        /// </summary>
        public int WashoutTime
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < 1)
                    return 0;
                if (_supports2ByteWashout)
                {
                    if (RequestPacket.Payload.Data.Length < 2)
                        return 0;
                    // The two-byte form is big-endian: 0x01 0x2C gives 300.
                    return (RequestPacket.Payload.Data[0] << 8) + RequestPacket.Payload.Data[1];
                }
                else
                    return RequestPacket.Payload.Data[0];
            }
            set
            {
                if (_supports2ByteWashout)
                {
                    // Only the low 16 bits are kept, high byte first.
                    RequestPacket.Payload.Data[0] = (byte)((value & 0xFF00) >> 8);
                    RequestPacket.Payload.Data[1] = (byte)(value & 0x00FF);
                }
                else
                    RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
    }
}
