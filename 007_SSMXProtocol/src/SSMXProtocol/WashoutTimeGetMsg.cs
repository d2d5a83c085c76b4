using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the time to wait for tracks to be lost.
    /// </summary>
    public class WashoutTimeGetMsg : SSXMsg
    {
        /// <summary>
        /// When true, the first two response bytes are read as one big-endian value; otherwise only
        /// the first byte counts.
        /// </summary>
        private bool _supports2ByteWashout;
        /// <summary>
        /// Constructor requests the washout time in seconds as a 2 byte value.
        /// </summary>
        public WashoutTimeGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 34;
            RequestPacket.Payload.MsgSubID = 2;
            RequestPacket.Payload.Access = AccessType.read;
            // This constructor assumes a sensor that supports the 2-byte washout time.
            _supports2ByteWashout = true;
        }

        /// <summary>
        /// Constructor sets request packet and uses the sensor version to determine if 2 byte washout time is used,
        /// which is supported from version 201 on.
        /// </summary>
        /// <param name="sensorVersion"></param>
        public WashoutTimeGetMsg(DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 34;
            RequestPacket.Payload.MsgSubID = 2;
            RequestPacket.Payload.Access = AccessType.read;
            _supports2ByteWashout = sensorVersion >= SensorSupport.v201;
        }

        /// <summary>
        /// On get, returns the time in seconds that sensor will wait before considering a track to be lost.
        /// </summary>
        public int WashoutTime
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 1)
                    return 0;
                // Example: data {0x01, 0x2C} gives 256 + 44 = 300 s in 2-byte mode, else 1 s. A
                // 1-byte answer is read as one byte even in 2-byte mode.
                if (_supports2ByteWashout && ResponsePacket.Payload.Data.Length > 1)
                    return (ResponsePacket.Payload.Data[0] << 8) + ResponsePacket.Payload.Data[1];
                else
                    return ResponsePacket.Payload.Data[0];
            }
        }
    }
}
