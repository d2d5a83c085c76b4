/*
 * Builds a Z3 write request with message ID 33 and sub-ID 0 carrying a one-byte payload, and
 * exposes that byte as a MeasurementUnits value.
 */
namespace SSMXProtocol
{
    /// <summary>
    /// Sets the measurement units.
    /// </summary>
    public class MeasurementUnitsSetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor for setting the measurement units.
        /// </summary>
        public MeasurementUnitsSetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 33;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// Standard or metric measurements.
        /// </summary>
        public MeasurementUnits Units
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length < 1 ) )
                {
                    return MeasurementUnits.Standard;
                }

                return (MeasurementUnits)this.RequestPacket.Payload.Data[0];
            }
            set
            {
                // The enum is cast straight to a byte, so its underlying number is what the
                // payload carries; the getter falls back to Standard only when the payload is
                // missing or empty.
                this.RequestPacket.Payload.Data[0] = (byte)value;
            }
        }



    }
}
