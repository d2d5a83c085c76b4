/*
 * Builds a write request for the sensor height and sizes the payload for the firmware format
 * chosen in the constructor. From v110 onward the height is stored as two bytes with
 * StoreAs10Dot6; otherwise it is rounded to one whole byte. The getter decodes the request buffer,
 * so it reads back whatever the setter stored.
 */
namespace SSMXProtocol
{
    public class SensorHeightSetMsg : SSXMsg
    {
        private bool _isV1_1;

        public SensorHeightSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 24;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // Adds 2000 to the base class timeout for this write.
            AddedTimeout = 2000;

            // The parameterless constructor always uses the two-byte format, so the one-byte
            // branch below is not reached from here.
            _isV1_1 = true;
            if (_isV1_1)
            {
                RequestPacket.Payload.Data = new byte[2];
            }
            else
            {
                RequestPacket.Payload.Data = new byte[1];
            }
        }

        public SensorHeightSetMsg(System.DateTime sensorVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 24;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            AddedTimeout = 2000;

            _isV1_1 = (sensorVersion >= SensorSupport.v110);
            if (_isV1_1)
            {
                RequestPacket.Payload.Data = new byte[2];
            }
            else
            {
                RequestPacket.Payload.Data = new byte[1];
            }
        }

        /// <summary>
        /// The getter returns 0 when the buffer is missing or its length does not fit the chosen
        /// format.
        /// </summary>
        public double SensorHeight
        {
            get
            {
                if (_isV1_1)
                {
                    if (RequestPacket.Payload == null ||
                        RequestPacket.Payload.Data == null ||
                        RequestPacket.Payload.Data.Length != 2)
                    {
                        return 0;
                    }
                    return CreateFloatFrom10Dot6(RequestPacket.Payload.Data, 0, 2);
                }
                else
                {
                    if (RequestPacket.Payload == null ||
                        RequestPacket.Payload.Data == null ||
                        RequestPacket.Payload.Data.Length != 1)
                    {
                        return 0;
                    }
                    return RequestPacket.Payload.Data[0];
                }
            }
            set
            {
                // The buffer was allocated by the constructor, so the setter writes into it in
                // place.
                if (_isV1_1)
                {
                    StoreAs10Dot6(RequestPacket.Payload.Data, 0, 2, value);
                }
                else
                {
                    // Adds 0.5 and then truncates, so 12.6 is sent as 13 and 12.4 as 12.
                    int sent = (int)(value + 0.5);
                    RequestPacket.Payload.Data[0] = (byte)(sent);
                }
            }
        }
    }
}
