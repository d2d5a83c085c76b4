namespace SSMXProtocol
{
    /// <summary>
    /// Get the Phase Map for track stop bar and collision warning indicator
    /// </summary>
    public class PhaseMapGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public PhaseMapGetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 40;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Protected if-detected phase<br/>
        /// -1 = no phase used
        /// </summary>
        public int[] ProtectedPhases
        {
            get
            {
                // All ten slots are preset to -1, so a missing or short reply reports no phases.
                int[] retVal = new int[10];
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    retVal[i] = -1;
                }

                // If these data aren't right, something is wrong -- return early.
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length < 20 ) )
                {
                    return retVal;
                }

                // The data is interleaved pairs, one pair per slot: even offsets protected, odd
                // offsets permissive. Twenty bytes cover all ten slots.
                int did = 0x0;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the protected phases here.
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    // This guards the buffer end. With the 20-byte minimum, all ten slots are
                    // read.
                    if ( did >= this.ResponsePacket.Payload.Data.Length )
                    {
                        break;
                    }

                    // 0xFF marks an unused slot.
                    if ( this.ResponsePacket.Payload.Data[did] == 0xFF )
                    {
                        retVal[i] = -1;
                    }
                    else
                    {
                        // Wire values are 0-based, so 1 is added: byte 0 reads as phase 1, and
                        // 0xFE as 255.
                        retVal[i] = (int)( this.ResponsePacket.Payload.Data[did] ) + 1;
                    }

                    did += 2;
                }

                return retVal;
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
                if ( ( this.ResponsePacket.Payload == null ) ||
                     ( this.ResponsePacket.Payload.Data == null ) ||
                     ( this.ResponsePacket.Payload.Data.Length < 20 ) )
                {
                    return retVal;
                }

                // Starting at 1 selects the odd, permissive offsets of each pair.
                int did = 0x1;

                // this iterates through data interleaved with permissive and proctected phases.
                // only take the permissive phases here.
                for ( int i = 0; i < retVal.Length; i++ )
                {
                    if ( did >= this.ResponsePacket.Payload.Data.Length )
                    {
                        break;
                    }

                    if ( this.ResponsePacket.Payload.Data[did] == 0xFF )
                    {
                        retVal[i] = -1;
                    }
                    else
                    {
                        retVal[i] = (int)( this.ResponsePacket.Payload.Data[did] ) + 1;
                    }

                    did += 2;
                }

                return retVal;
            }
        }
    }
}
