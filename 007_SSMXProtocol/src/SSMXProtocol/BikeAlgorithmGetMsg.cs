/*
 * Reads and writes the on/off flag held under message ID 0x2C, sub ID 0xFF, on the Z3 protocol. A
 * read request returns one byte, which the get message turns into a bool, with any nonzero value
 * meaning true. The set message stores 1 or 0 in its single request byte. A missing payload, or
 * one of any length other than one, reads as false.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for BikeAlgorithmGetMsg.
	/// </summary>
	public class BikeAlgorithmGetMsg : SSXMsg
	{
		public BikeAlgorithmGetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x2C;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.read;
		}

        public bool BikeAlgorithm 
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
	}

    public class BikeAlgorithmSetMsg : SSXMsg
	{
		public BikeAlgorithmSetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x2C;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.write;
			// Allocated here so the BikeAlgorithm setter can write byte 0 directly.
			RequestPacket.Payload.Data = new byte[ 1 ];
		}
		
        public bool BikeAlgorithm 
        {
            get 
            { 
			    if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
				    || ( RequestPacket.Payload.Data.Length != 1 ) )
				    return false;
                else
				    return (RequestPacket.Payload.Data[0] != 0 );
            }
            set 
            { 
                if( value ) 
                    RequestPacket.Payload.Data[0] = 1;
                else
                    RequestPacket.Payload.Data[0] = 0;
            }
        }
	}
}
