using System;
using LorvoRa;

namespace SSMXProtocol
{
    /// <summary>
    /// This class gets the configuration of the zone specified in the constructor.
    /// </summary>
    public class ZoneConfigGetMsg : SSXMsg
    {
        /// <summary>
        /// When true, a 27-byte answer carries extend and delay bytes after the state byte.
        /// </summary>
        private bool _supportsExtendDelay;
        /// <summary>
        /// Constructor sets zone ID and access type. Extend and delay are expected in the response.
        /// </summary>
        /// <param name="zone"></param>
        public ZoneConfigGetMsg(int zone)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 10;
            // Only the low 8 bits of the zone ID are sent: 256 goes out as 0.
            RequestPacket.Payload.MsgSubID = (byte)zone;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200; // NIR does not respond for some time after PPO is released, hence the need for more timeout
            _supportsExtendDelay = true;
        }

        /// <summary>
        /// Constructor sets zone ID and access type. Compares version to see if extend and delay is supported.
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="sensorVersion"></param>
        public ZoneConfigGetMsg(int zone, DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 10;
            RequestPacket.Payload.MsgSubID = (byte)zone;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200; // NIR does not respond for some time after PPO is released, hence the need for more timeout
            _supportsExtendDelay = sensorVersion >= SensorSupport.v140;
        }

        /// <summary>
        /// On get, extracts data from the response packet and creates a zone object using the data.
        /// </summary>
        public Zone Zone
        {
            get
            {
                // A length of 25 indicates that sensor version does not support extend and delay.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || (ResponsePacket.Payload.Data.Length != 25 && ResponsePacket.Payload.Data.Length != 27))
                    return null;
                // Layout: state (1 byte), then extend and delay (1 byte each) only in 27-byte
                // data, then twelve 2-byte values: four corners and two measurement points, each X
                // then Y. 1 + 24 = 25; 25 + 2 = 27.
                uint offset = 0;
                Zone z = new Zone();
                z.ID = ResponsePacket.Payload.MsgSubID;
                // A zero first byte gives a zone with only ID set: DISABLED, empty polygon, unset
                // measurement points.
                if (ResponsePacket.Payload.Data[0] != 0)
                {
                    z.State = (Zone.ZoneState)ResponsePacket.Payload.Data[offset++];
                    if (_supportsExtendDelay && ResponsePacket.Payload.Data.Length == 27)
                    {
                        // Extend and delay come in tenths: a byte of 25 gives 2.5.
                        z.Extend = (float)ResponsePacket.Payload.Data[offset++]/10;
                        z.Delay = (float)ResponsePacket.Payload.Data[offset++]/10;
                    }
                    FPoint[] poly = new FPoint[4];
                    float x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    float y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    poly[0] = new FPoint(x, y);

                    x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    poly[1] = new FPoint(x, y);

                    x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    poly[2] = new FPoint(x, y);

                    x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    poly[3] = new FPoint(x, y);

                    z.Polygon = poly;
                    x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    z.MeasurementPoint1 = new FPoint(x, y);

                    x = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    z.MeasurementPoint2 = new FPoint(x, y);

                    // All-zero calibration points become the (-1, -1) mark Zone uses for unset
                    // points.
                    if (z.MeasurementPoint1.X == 0.0 && z.MeasurementPoint1.Y == 0.0 && z.MeasurementPoint2.X == 0.0 && z.MeasurementPoint2.Y == 0.0)
                    {
                        z.MeasurementPoint1 = new FPoint(-1.0, -1.0);
                        z.MeasurementPoint2 = new FPoint(-1.0, -1.0);
                    }

                    // Each coordinate of 1023 is mapped to -1 on its own; this edits the stored
                    // FPoint through the getter.
                    if (z.MeasurementPoint1.X == 1023.0)
                        z.MeasurementPoint1.X = -1.0;
                    if (z.MeasurementPoint1.Y == 1023.0)
                        z.MeasurementPoint1.Y = -1.0;
                    if (z.MeasurementPoint2.X == 1023.0)
                        z.MeasurementPoint2.X = -1.0;
                    if (z.MeasurementPoint2.Y == 1023.0)
                        z.MeasurementPoint2.Y = -1.0;
                }
                return z;
            }
        }
    }
}
