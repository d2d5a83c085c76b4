/*
 * Reads and writes one on/off setting through message ID 0x2F with sub ID 0xFF on the Z3 protocol.
 * The get message sends a read request and maps the response byte to a bool. The set message keeps
 * a one-byte request payload that its property fills with 0 or 1. Both getters return false when
 * the payload is missing or is not exactly one byte long.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for AdaptiveFilterGetMsg.
	/// </summary>
	public class AdaptiveFilterGetMsg : SSXMsg
	{
		public AdaptiveFilterGetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x2F;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.read;
		}

        public bool AdaptiveFilter 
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

    public class AdaptiveFilterSetMsg : SSXMsg
	{
		public AdaptiveFilterSetMsg() : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x2F;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.write;
			// The setter writes Data[0] without any checks, so this one-byte buffer must exist
			// before AdaptiveFilter is assigned.
			RequestPacket.Payload.Data = new byte[ 1 ];
		}

		
        public bool AdaptiveFilter 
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
                if( !value ) 
                    RequestPacket.Payload.Data[0] = 0;
                else
                    RequestPacket.Payload.Data[0] = 1;
            }
        }
	}
}
