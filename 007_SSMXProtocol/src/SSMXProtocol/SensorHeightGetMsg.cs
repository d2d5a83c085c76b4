/*
 * Reads the sensor's mounting height, and the width of the reply depends on the firmware version.
 * From v110 onward the reply is two bytes decoded by CreateFloatFrom10Dot6; before that it is a
 * single whole-number byte.
 */
namespace SSMXProtocol
{
    public class SensorHeightGetMsg : SSXMsg
    {
        /// <summary>
        /// Picks the two-byte reply format over the one-byte format; the parameterless constructor
        /// always picks two bytes.
        /// </summary>
        private bool _isV1_1;

        public SensorHeightGetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 24;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
            _isV1_1 = true; 
        }

        public SensorHeightGetMsg(System.DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 24;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
            _isV1_1 = (sensorVersion >= SensorSupport.v110);

        }

        /// <summary>
        /// Returns 0 when the reply is missing or its length does not match the chosen format, for
        /// example when a one-byte reply is read in the two-byte mode.
        /// </summary>
        public double SensorHeight
        {
            get
            {
                if (_isV1_1)
                {
                    if (ResponsePacket.Payload == null ||
                        ResponsePacket.Payload.Data == null ||
                        ResponsePacket.Payload.Data.Length != 2)
                    {
                        return 0;
                    }
                    return CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 0, 2);
                }
                else
                {
                    if (ResponsePacket.Payload == null ||
                        ResponsePacket.Payload.Data == null ||
                        ResponsePacket.Payload.Data.Length != 1)
                    {
                        return 0;
                    }
                    return ResponsePacket.Payload.Data[0];
                }
            }
        }
    }
}
