using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the current track hold time.
    /// </summary>
    public class TrackHoldTimeGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor sets sub type and access type.
        /// </summary>
        public TrackHoldTimeGetMsg()
            : base(Protocol.Z3)
        {
            // This uses the same MsgID 48 as TrackHoldTimeSetMsg; only the access type differs.
            RequestPacket.Payload.MsgID = 48;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Constructor sets sub type and access type.
        /// </summary>
        /// <param name="sensorVersion"></param>
        public TrackHoldTimeGetMsg(DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 48;
            RequestPacket.Payload.MsgSubID = 0;
            RequestPacket.Payload.Access = AccessType.read; ;
        }

        /// <summary>
        /// On get, if enabled, returns the time in milliseconds will wait after track is lost on a target
        /// before ending the track. If disabled, returns the number of scans to wait after the track is
        /// lost before ending the track.
        /// </summary>
        public int TrackHoldTime
        {
            get
            {
                //make sure there is a packet and there are enough data bytes
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 2)
                    return 0;
                // The hold time is a 16-bit big-endian value with the high byte first: 0x01 0xF4
                // gives 500. A reply shorter than two bytes also yields 0, so 0 does not prove the
                // sensor sent a zero.
                return (ResponsePacket.Payload.Data[0] << 8) + ResponsePacket.Payload.Data[1];
            }
        }
    }
}
