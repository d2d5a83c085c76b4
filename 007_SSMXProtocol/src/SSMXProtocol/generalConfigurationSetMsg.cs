namespace SSMXProtocol
{
    /// <summary>
    /// Sets SmartSensor General Configuration Locations.
    /// </summary>
    public class GeneralConfigurationSetMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GeneralConfigurationSetMsg()
            : base( Protocol.Z3 )
        {
            // This uses the same layout as the get message, but no data buffer is allocated here.
            // Every setter silently does nothing until the caller assigns Data of at least 82
            // bytes.
            this.RequestPacket.Payload.MsgID = 0;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The wait is extended by 1000, matching the get message.
            this.AddedTimeout = 1000;
        }

        /// <summary>
        /// Sets the mounting orientation of the sensor.  This is a 1-character string.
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
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.RequestPacket.Payload.Data, 0, 1 );
            }
            set
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    // Without a buffer the assignment is dropped, and no error is raised.
                    return;
                }

                // The return value is discarded, so only changes made inside the existing Data
                // array take effect.
                StoreBytesToBuffer( this.RequestPacket.Payload.Data, 0, 1, value );
            }
        }

        /// <summary>
        /// Sets the physical location of the device.
        /// Should be a 32-character string -- includes trailing spaces.
        /// This byte array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 32 characters.
        /// </summary>
        public string Location
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.RequestPacket.Payload.Data, 1, 32 );
            }
            set
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return;
                }

                // The 32-byte field at offset 1 ends at byte 32, right before the description at
                // 33.
                StoreBytesToBuffer( this.RequestPacket.Payload.Data, 1, 32, value );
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
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.RequestPacket.Payload.Data, 33, 32 );
            }
            set
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return;
                }

                // The description occupies bytes 33-64, ending right before the serial number.
                StoreBytesToBuffer( this.RequestPacket.Payload.Data, 33, 32, value );
            }
        }

        /// <summary>
        /// Sets the device's serial number.
        /// This byte array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 16 characters.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return null;
                }

                return CreateString( this.RequestPacket.Payload.Data, 65, 16 );
            }
            set
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return;
                }

                // The serial occupies bytes 65-80; units follow at 81.
                StoreBytesToBuffer( this.RequestPacket.Payload.Data, 65, 16, value );
            }
        }

        /// <summary>
         /// Sets the measurement units set in the sensor.<br/>
        /// metric<br/>
        /// english<br/>
        /// </summary>
        public byte Units
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return (byte)0;
                }

                return this.RequestPacket.Payload.Data[81];
            }
            set
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) )
                {
                    return;
                }

                // The value is already a byte and is written directly at offset 81.
                this.RequestPacket.Payload.Data[81] = (byte)value;
            }
        }
    }
}
