/*
 * Builds the write message for one zone's configuration, with the zone number as the message sub
 * ID, and converts between a Zone and the payload bytes. The payload is a state byte, an optional
 * extend and delay byte pair, then twelve 2-byte values: four polygon corners and two measurement
 * points, X then Y. Whether the pair is present is fixed per instance, so the getter reads a
 * payload correctly only if it uses that same layout.
 */
using System;
using LorvoRa;

namespace SSMXProtocol
{
    public class ZoneConfigSetMsg : SSXMsg
    {
        /// <summary>
        /// True makes the payload 27 bytes (1 + 2 + 24); false makes it 25 (1 + 24).
        /// </summary>
        private bool _supportsExtendDelay = false;

        public ZoneConfigSetMsg(int zone)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = (byte)SSMX_Payload_MsgId.zone;
            RequestPacket.Payload.MsgSubID = (byte)zone;
            RequestPacket.Payload.Access = AccessType.write;

            // Assume by default this sensor version will support the extended delay upon initialization 
            _supportsExtendDelay = true;
        }

        public ZoneConfigSetMsg(int zone, DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = (byte)SSMX_Payload_MsgId.zone;
            RequestPacket.Payload.MsgSubID = (byte)zone;
            RequestPacket.Payload.Access = AccessType.write;

            // Extend and delay are sent only when the sensor version date is on or after
            // SensorSupport.v140.
            _supportsExtendDelay = (sensorVersion >= SensorSupport.v140);
        }

        public Zone Zone
        {
            get
            {
                // Any payload length other than 25 or 27 returns null.
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null ||
                    (RequestPacket.Payload.Data.Length != 25 && RequestPacket.Payload.Data.Length != 27))
                {
                    return null;
                }

                uint offset = 0;
                Zone ReturnVal = new Zone();
                ReturnVal.ID = (int)RequestPacket.Payload.MsgSubID;

                // A zero first byte, which the setter leaves for disabled zones, yields a Zone
                // with only its ID set.
                if (RequestPacket.Payload.Data[0] != 0)
                {
                    ReturnVal.State = (Zone.ZoneState)(RequestPacket.Payload.Data[offset++]);
                    if (_supportsExtendDelay)
                    {
                        // Values are stored in tenths, so byte 25 reads back as 2.5.
                        ReturnVal.Extend = RequestPacket.Payload.Data[offset++] / 10f;
                        ReturnVal.Delay = RequestPacket.Payload.Data[offset++] / 10f;
                    }

                    FPoint[] NewPoints = new FPoint[4];
                    float x = 0, y = 0;
                    // Offsets advance two bytes per coordinate; point 0 starts at byte 3 with
                    // extend and delay, and at byte 1 without them.
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    NewPoints[0] = new FPoint(x, y);
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    NewPoints[1] = new FPoint(x, y);
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    NewPoints[2] = new FPoint(x, y);
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    NewPoints[3] = new FPoint(x, y);

                    ReturnVal.Polygon = NewPoints;
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    ReturnVal.MeasurementPoint1 = new FPoint(x, y);
                    x = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    y = CreateFloatFrom10Dot6(RequestPacket.Payload.Data, (int)offset, 2);
                    offset += 2;
                    ReturnVal.MeasurementPoint2 = new FPoint(x, y);
                }

                return ReturnVal;
            }
            set
            {
                uint offset = 0;

                if (_supportsExtendDelay)
                {
                    // A fresh array is made on each set, so a disabled zone's data is all zeros.
                    RequestPacket.Payload.Data = new byte[27];
                }
                else
                {
                    RequestPacket.Payload.Data = new byte[25];
                }

                RequestPacket.Payload.Data[0] = 0;
                // The zone's own ID overrides the zone number given to the constructor.
                RequestPacket.Payload.MsgSubID = (byte)value.ID;
                if (value.State != Zone.ZoneState.disabled)
                {
                    RequestPacket.Payload.Data[offset++] = (byte)value.State;
                    if (_supportsExtendDelay)
                    {
                        // Multiplied by ten and cast to byte, so 2.57 is sent as 25 and reads back
                        // as 2.5.
                        RequestPacket.Payload.Data[offset++] = (byte)(value.Extend * 10f);
                        RequestPacket.Payload.Data[offset++] = (byte)(value.Delay * 10f); 
                    }
                    // When the zone is enabled, Polygon must hold at least four points and both
                    // measurement points must be set.
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[0].X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[0].Y);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[1].X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[1].Y);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[2].X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[2].Y);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[3].X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.Polygon[3].Y);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.MeasurementPoint1.X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.MeasurementPoint1.Y);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.MeasurementPoint2.X);
                    offset += 2;
                    StoreAs10Dot6(RequestPacket.Payload.Data, (int)offset, 2, value.MeasurementPoint2.Y);
                    offset += 2;
                }
            }
        }
    }
}
