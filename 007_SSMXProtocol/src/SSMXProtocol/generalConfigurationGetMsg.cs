namespace SSMXProtocol
{
    /// <summary>
    /// Obtains the sensor's general configuration information.
    /// </summary>
    public class GeneralConfigurationGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public GeneralConfigurationGetMsg()
            : base( Protocol.Z3 )
        {
            // The layout is orientation 0, location 1-32, description 33-64, serial 65-80, units
            // 81. Reading every field needs at least 82 bytes.
            this.RequestPacket.Payload.MsgID = 0;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
            // The wait is extended by 1000, the same value GeneralConfigurationSetMsg uses.
            this.AddedTimeout = 1000;
        }

        /// <summary>
        /// Gets the mounting orientation of the sensor.  This is a 1-character string.<br/>
        /// <list type="table">
        /// <item><term>N</term><description>north</description></item>
        /// <item><term>E</term><description>east</description></item>
        /// <item><term>S</term><description>south</description></item>
        /// <item><term>W</term><description>west</description></item>
        /// </list>
        /// </summary>
        public string Orientation
        {
            get
            {
                // The getters check only for null, not length. Data must reach each field's last
                // byte for that field to be read.
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) )
                {
                    // Missing data yields null here, not an empty string.
                    return null;
                }

                return CreateString( this.ResponsePacket.Payload.Data, 0, 1 );
            }
        }

        /// <summary>
        /// Gets the physical location of the device.
        /// Should be a 32-character string -- includes trailing spaces.
        /// This byte array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 32 characters.
        /// </summary>
        public string Location
        {
            get
            {
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.ResponsePacket.Payload.Data, 1, 32 );
            }
        }

        /// <summary>
        /// A user-defined description of the SmartSensor.
        /// This byte array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 32 characters.
        /// </summary>
        public string Description
        {
            get
            {
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.ResponsePacket.Payload.Data, 33, 32 );
            }
        }

        /// <summary>
        /// The device's serial number.
        /// This byte array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 16 characters.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.ResponsePacket.Payload.Data, 65, 16 );
            }
        }

        /// <summary>
        /// Gets the measurement units set in the sensor.<br/>
        /// <list type="number">
        /// <item><term>english</term><description>Speeds measured in MPH, and lengths measured in Feet.</description></item>
        /// <item><term>metric</term><description>Speeds measured in KPH, and lengths measured in Meters.</description></item>
        /// </list>
        /// </summary>
        public byte Units
        {
            get
            {
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) )
                {
                    return (byte)0;
                }

                // This is the raw byte at offset 81; no mapping to english or metric is done here.
                return this.ResponsePacket.Payload.Data[81];
            }
        }
    }
}
