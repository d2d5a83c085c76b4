/*
 * Requests the sensor's failsafe status and exposes the one-byte reply as an overall state plus
 * one flag per failure cause. FailsafeState reports InFailsafe when any bit of the byte is set and
 * Unknown when there is no payload or data. Each status property first checks for Unknown and then
 * tests its own bit, from 0x01 for all RF channels up to 0x40 for blind sensor.
 */
namespace SSMXProtocol
{
    public class SensorFailsafeStatusMsg : SSXMsg
    {
        public SensorFailsafeStatusMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 28;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// The values are bit positions in the status byte, so BlindSensor = 6 matches mask 0x40
        /// and CorruptedFlash = 4 matches mask 0x10.
        /// </summary>
        public enum FailsafeStatusBitLocations
        {
            AllRFChannelFailure = 0,
            OneOrMoreRFChannelFailure = 1,
            NoActiveOutputChannels = 2,
            ConfigurationSizeChange = 3,
            CorruptedFlash,
            AdcFailure,
            BlindSensor
        };

        /// <summary>
        /// Failsafe and NotFailsafe are aliases with the same numeric values as InFailsafe and
        /// NotInFailsafe.
        /// </summary>
        public enum SensorFailsafeState
        {
            NotInFailsafe = 0,
            InFailsafe,
            Unknown,
            Failsafe = InFailsafe,
            NotFailsafe = NotInFailsafe
        };

        /// <summary>
        /// A byte of 0x05 gives InFailsafe, and the bit properties then report all RF channels and
        /// no active outputs.
        /// </summary>
        public SensorFailsafeState FailsafeState
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return SensorFailsafeState.Unknown;
                else
                {
                    if (ResponsePacket.Payload.Data[0] > 0)
                        return SensorFailsafeState.InFailsafe;
                    else
                        return SensorFailsafeState.NotInFailsafe;
                }
            }
        }

        public bool AllRFChannelFailureStatus
        {
            get
            {
                // With no reply data every flag reads false, which is the same result as a clear
                // bit.
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;

                uint bitMask = 0x01;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool OneOrMoreRFChannelFailureStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x02;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool NoActiveOutputChannelsStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x04;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Bit 5, which sits between the corrupted-flash and blind-sensor bits.
        /// </summary>
        public bool AdcFailureStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x20;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool ConfigurationSizeChangeStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x08;
                if ((ResponsePacket.Payload.Data[0] & bitMask ) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool CorruptedFlashStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x10;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool BlindSensorStatus
        {
            get
            {
                if (FailsafeState == SensorFailsafeState.Unknown)
                    return false;
                uint bitMask = 0x40;
                if ((ResponsePacket.Payload.Data[0] & bitMask) > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
