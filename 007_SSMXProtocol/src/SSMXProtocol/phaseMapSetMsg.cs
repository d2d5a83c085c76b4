namespace SSMXProtocol
{
    /// <summary>
    /// Set the Phase Map for track stop bar and collision warning indicator
    /// </summary>
    public class PhaseMapSetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public PhaseMapSetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 40;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // The 20 zero bytes read back as phase 1 in every slot, not -1, until the setters run.
            this.RequestPacket.Payload.Data = new byte[20];
        }

        /// <summary>
        /// Protected if-detected phase<br/>
        /// -1 = no phase used
        /// </summary>
        public int[] ProtectedPhases
        {
            get
            {
                // Slots are preset to -1 so a missing or short buffer reports no phases.
                int[] retVal = new int[10];
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    retVal[i] = -1;
                }

                // If these data aren't right, something is wrong -- return early.
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length < 20 ) )
                {
                    return retVal;
                }

                int did = 0x0;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the protected phases here.
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    if ( did >= this.RequestPacket.Payload.Data.Length )
                    {
                        break;
                    }

                    if ( this.RequestPacket.Payload.Data[did] == 0xFF )
                    {
                        retVal[i] = -1;
                    }
                    else
                    {
                        retVal[i] = (int)( this.RequestPacket.Payload.Data[did] ) + 1;
                    }

                    did += 2;
                }

                return retVal;
            }

            set
            {
                // Only even offsets are written. Permissive bytes are left untouched, so the two
                // properties can be set in either order.
                int did = 0x0;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the protected phases here.
                for ( int i = 0; i < value.Length; i++ )
                {
                    // Arrays longer than ten stop at the buffer end. Shorter arrays leave the
                    // remaining slots unchanged.
                    if ( did >= this.RequestPacket.Payload.Data.Length )
                    {
                        break;
                    }

                    if ( value[i] == -1 )
                    {
                        this.RequestPacket.Payload.Data[did] = 0xFF;
                    }
                    else
                    {
                        // Phases are stored 0-based, so 1 becomes byte 0. Values outside 1-256 are
                        // narrowed to 8 bits; for example, 0 becomes 0xFF and reads back as -1.
                        this.RequestPacket.Payload.Data[did] = (byte)( value[i] - 1 );
                    }

                    did += 2;
                }
            }
        }

        /// <summary>
        /// Permissive if-detected phase<br/>
        /// -1 = no phase used
        /// </summary>
        public int[] PermissivePhases
        {
            get
            {
                int[] retVal = new int[10];
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    retVal[i] = -1;
                }

                // If these data aren't right, something is wrong -- return early.
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length < 20 ) )
                {
                    return retVal;
                }

                int did = 0x1;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the permissive phases here.
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    if ( did >= this.RequestPacket.Payload.Data.Length )
                    {
                        break;
                    }

                    if ( this.RequestPacket.Payload.Data[did] == 0xFF )
                    {
                        retVal[i] = -1;
                    }
                    else
                    {
                        retVal[i] = (int)( this.RequestPacket.Payload.Data[did] ) + 1;
                    }

                    did += 2;
                }

                return retVal;
            }

            set
            {
                // Starting at 1 writes only the odd, permissive offsets, leaving protected bytes
                // untouched.
                int did = 0x1;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the permissive phases here.
                for ( int i = 0; i < value.Length; i++ )
                {
                    if ( did >= this.RequestPacket.Payload.Data.Length )
                    {
                        break;
                    }

                    if ( value[i] == -1 )
                    {
                        this.RequestPacket.Payload.Data[did] = 0xFF;
                    }
                    else
                    {
                        // This uses the same 0-based storage as the protected setter: phase 1
                        // becomes byte 0.
                        this.RequestPacket.Payload.Data[did] = (byte)( value[i] - 1 );
                    }

                    did += 2;
                }
            }
        }
    }
}
