namespace SSMXProtocol
{
    /// <summary>
    /// Used to set the parameters of the auxiliary failsafe.
    /// </summary>
    public class FailsafeSettingsSetMsg : SSXMsg
    {
        /// <summary>
        /// Determines the type of assertion that the sensor will declare itself in failmode.
        /// </summary>
        public enum AssertionType
        {
            /// <summary>When there is no change in calls, the sensor will panic.</summary>
            constant_no_calls = 0,
            /// <summary>When there is a constant call, (esp. with No Track mode) the sensor will panic.</summary>
            constant_call = 1,
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FailsafeSettingsSetMsg()
            : base( Protocol.Z3 )
        {
            // The same ID and sub ID are used as in FailsafeSettingsGetMsg; write access makes
            // this the set.
            this.RequestPacket.Payload.MsgID = 15;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The layout is byte 0 enable, bytes 1-2 timer, byte 3 assertion. The buffer is
            // allocated here so setters can index without checks. All bytes start at zero:
            // disabled, time 0, constant_no_calls.
            this.RequestPacket.Payload.Data = new byte[4];
        }

        /// <summary>
        /// Enable/disable the failsafe function.<br/>
        /// <list type="number">
        /// <item><term>true</term><description>Panic brake method is active and will start counting according to timer.</description></item>
        /// <item><term>false</term><description>Normal algorythm operation; disable Panic brake.</description></item>
        /// </list>
        /// </summary>
        public bool Enable
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 4 ) )
                {
                    return false;
                }

                if ( this.RequestPacket.Payload.Data[0] == (byte)1 )
                {
                    return true;
                }

                return false;
            }
            set
            {
                // The byte is cleared first, so false writes 0 and true writes exactly 1, the only
                // value the getter accepts as enabled.
                this.RequestPacket.Payload.Data[0] = (byte)0;

                if ( value )
                {
                    this.RequestPacket.Payload.Data[0] = (byte)1;
                }
            }
        }

        /// <summary>
        /// Panic brake timer value in seconds - 0 to 4096 seconds. 
        /// Value of 0 will have the effect of pulsed output ON EVERY DETECTOR HIT.
        /// </summary>
        public int Time
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 4 ) )
                {
                    return 0;
                }

                // This reads back the same two bytes the Time setter writes.
                return CreateInt( this.RequestPacket.Payload.Data, 1, 2 );
            }
            set
            {
                // The returned buffer is assigned back to Data. Every getter here needs Data to
                // remain exactly 4 bytes long.
                this.RequestPacket.Payload.Data = StoreBytesToBuffer( this.RequestPacket.Payload.Data, 1, 2, value );
            }
        }

        /// <summary>
        /// Gets or sets the assertion type that the sensor will use to decide it is panicking<br/>
        /// <list type="number">
        /// <item><term>constant_no_calls</term><description>When there is no change in calls, the sensor will panic.</description></item>
        /// <item><term>constant_call</term><description>When there is a constant call, (esp. with No Track mode) the sensor will panic.</description></item>
        /// </list>
        /// </summary>
        public AssertionType Assertion
        {
            get
            {
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 4 ) )
                {
                    return AssertionType.constant_no_calls;
                }

                return (AssertionType)this.RequestPacket.Payload.Data[3];
            }
            set
            {
                // The enum is narrowed to byte at offset 3; only its low 8 bits are kept.
                this.RequestPacket.Payload.Data[3] = (byte)value;
            }
        }

    }
}
