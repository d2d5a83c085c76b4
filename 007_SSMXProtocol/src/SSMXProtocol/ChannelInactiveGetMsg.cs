/*
 * Reads and writes the channel-inactive feature through message ID 0x32, where the sub ID picks
 * the record: 0 for a one-byte on/off flag and 1 for five-byte settings. The get message always
 * asks for sub ID 0, and its Settings property decodes only a five-byte response. In the set
 * message, assigning Settings switches to sub ID 1 with a new five-byte payload. Assigning
 * ChannelInactive sets sub ID 0 and writes only byte 0 of the existing payload.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for ChannelInactiveGetMsg.
	/// </summary>
	public class ChannelInactiveGetMsg : SSXMsg
	{
        public ChannelInactiveGetMsg()  : 
            base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x32;
			RequestPacket.Payload.MsgSubID = 0x00;
			RequestPacket.Payload.Access = AccessType.read;
        }

        public bool ChannelInactive 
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
 		/// Returns default settings unless the response is exactly five bytes. Bytes 0–2 form a
 		/// big-endian InactiveTime, and bytes 3–4 hold the minimum detection time as a 10.6 value.
 		/// Example: 0x00 0x01 0x2C gives an InactiveTime of 300.
 		/// </summary>
 		public ChannelInactiveSettings Settings 
		{ 
			get
			{
				ChannelInactiveSettings settings = new ChannelInactiveSettings();
				if( (ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
					|| ( ResponsePacket.Payload.Data.Length != 5 ) )
					return settings;
				settings.InactiveTime = 
					(ResponsePacket.Payload.Data[0]<<16) +
					(ResponsePacket.Payload.Data[1]<<8) +
					(ResponsePacket.Payload.Data[2]);
                settings.MinDetectionTime = 
                    CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, 3, 2 );
                return settings;
			}
		}
    }

    public class ChannelInactiveSetMsg : SSXMsg
	{
        public ChannelInactiveSetMsg()  : 
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x32;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.write;
            RequestPacket.Payload.Data = new byte[ 1 ];
        }

        public bool ChannelInactive 
        {
            set 
            { 
                RequestPacket.Payload.MsgSubID = 0x00;
                if( !value ) 
                    RequestPacket.Payload.Data[0] = 0;
                else
                    RequestPacket.Payload.Data[0] = 1;
            }
            get 
            { 
			    // This getter reads false once Settings has replaced the payload with five bytes.
			    if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
				    || ( RequestPacket.Payload.Data.Length != 1 ) )
				    return false;
                else
				    return (RequestPacket.Payload.Data[0] != 0 );
            }
        }
 		public ChannelInactiveSettings Settings 
		{ 
			get
			{
				ChannelInactiveSettings settings = new ChannelInactiveSettings();
				if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
					|| ( RequestPacket.Payload.Data.Length != 5 ) )
					return settings;
				settings.InactiveTime = 
					(RequestPacket.Payload.Data[0]<<16) +
					(RequestPacket.Payload.Data[1]<<8) +
					(RequestPacket.Payload.Data[2]);
                settings.MinDetectionTime = 
                    CreateFloatFrom10Dot6( RequestPacket.Payload.Data, 3, 2 );
                return settings;
			}
			set
			{
                // Sub ID 1 selects the settings record; a later ChannelInactive assignment sets it
                // back to 0.
                RequestPacket.Payload.MsgSubID = 0x01;
        		RequestPacket.Payload.Data = new byte[5];
				// Only the low 24 bits of InactiveTime are sent, so 0x01000005 goes out as 5.
				RequestPacket.Payload.Data[0] = (byte)((value.InactiveTime & 0x00FF0000 )>>16);
				RequestPacket.Payload.Data[1] = (byte)((value.InactiveTime & 0x0000FF00 )>>8);
				RequestPacket.Payload.Data[2] = (byte)((value.InactiveTime & 0x000000FF ));
                StoreAs10Dot6( RequestPacket.Payload.Data, 3, 2, value.MinDetectionTime );
			}
        }
	}
}
