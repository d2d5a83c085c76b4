/*
 * Reads and writes one on/off flag through message ID 0x25 on the Z3 protocol, with the sub ID
 * starting at 0. The get message turns a one-byte response into a bool, and the set message writes
 * 1 or 0 into its one-byte request. Both messages expose the write-only PossiblyBlindMsg property,
 * which replaces the sub ID before sending.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for BlindSensorGetMsg.
	/// </summary>
	public class BlindSensorGetMsg : SSXMsg
	{

		public BlindSensorGetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x25;
			RequestPacket.Payload.MsgSubID = 0x00;
			RequestPacket.Payload.Access = AccessType.read;
		}

        public bool BlindSensor 
        {
            get 
            { 

			    if( (ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
				    || ( ResponsePacket.Payload.Data.Length != 1 ) )
				    return false;
                else
				    return (ResponsePacket.Payload.Data[0] != 0 );
            }
        }
        /// <summary>
        /// The byte cast keeps only the low eight bits, so 256 selects sub ID 0 and 300 selects 44.
        /// </summary>
        public int PossiblyBlindMsg
        {
            set
            {
              RequestPacket.Payload.MsgSubID = (byte)value;
            }
        }
  }

    public class BlindSensorSetMsg : SSXMsg
	{
		public BlindSensorSetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x25;
			RequestPacket.Payload.MsgSubID = 0x00;
			RequestPacket.Payload.Access = AccessType.write;
			// The one-byte buffer lets the BlindSensor setter write index 0 without allocating
			// anything.
			RequestPacket.Payload.Data = new byte[ 1 ];
		}

        public bool BlindSensor 
        {
            set 
            { 
                if( !value ) 
                    RequestPacket.Payload.Data[0] = 0;
                else
                    RequestPacket.Payload.Data[0] = 1;
            }
            get 
            { 
			    if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
				    || ( RequestPacket.Payload.Data.Length != 1 ) )
				    return false;
                else
				    return (RequestPacket.Payload.Data[0] != 0 );
            }
        }
        public int PossiblyBlindMsg
        {
            set
            {
				RequestPacket.Payload.MsgSubID = (byte)value;
            }
        }
    }
}
