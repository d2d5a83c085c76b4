using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the track hold time.  You can only write with this message type, if you wish to read the
    /// track hold time use TrackHoldTimeGetMsg.
    /// </summary>
    public class TrackHoldTimeSetMsg : SSXMsg
    {
        private bool _supports2ByteWashout;
        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 2 byte array.
        /// </summary>
        public TrackHoldTimeSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 48;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.write;
            // The setter writes straight into these two bytes and relies on this buffer already
            // existing.
            RequestPacket.Payload.Data = new byte[2];
        }

        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 2 byte array.
        /// </summary>
        public TrackHoldTimeSetMsg(DateTime dspVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 48;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[2];
        }

        /// <summary>
        /// If enabled, returns the time in milliseconds will wait after track is lost on a target
        /// before ending the track.  If disabled, returns the number of scans to wait after the track is
        /// lost on a target before ending the track.
        /// </summary>
        public int TrackHoldTime
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < 2)
                    return 0;
                // This reads back the request bytes in the same high-byte-first order the setter
                // uses.
                return (RequestPacket.Payload.Data[0] << 8) + RequestPacket.Payload.Data[1];
            }
            set
            {
                // Only the low 16 bits are kept, high byte first: 500 becomes 0x01 0xF4. Larger or
                // negative values keep just their low 16 bits.
                RequestPacket.Payload.Data[0] = (byte)((value & 0xFF00) >> 8);
                RequestPacket.Payload.Data[1] = (byte)(value & 0x00FF);
            }
        }
    }
}
