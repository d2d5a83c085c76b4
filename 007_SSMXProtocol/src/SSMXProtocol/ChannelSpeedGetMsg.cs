/*
 * Reads the speed range of one channel through message ID 0x2E, with the channel number as the sub
 * ID. The response carries two 10.6 values: the minimum at bytes 0–1 and the maximum at bytes 2–3.
 * Each property returns -1 only when its own bytes are missing, so a two-byte response still
 * yields MinSpeed while MaxSpeed reads -1.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for ChannelSpeedGetMsg.
	/// </summary>
	public class ChannelSpeedGetMsg : SSXMsg
	{
		public ChannelSpeedGetMsg( int channel)  : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x2E;
			RequestPacket.Payload.MsgSubID = (byte)channel;
			RequestPacket.Payload.Access = AccessType.read;
		}

        public float MinSpeed 
        {
            get 
            { 
			    if( (ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
				    || ( ResponsePacket.Payload.Data.Length < 2 ) )
				    return -1;  // unexpected response
                else
                    return CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, 0, 2 );
            }
        }
        public float MaxSpeed 
        {
            get 
            { 
			    if( (ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
				    || ( ResponsePacket.Payload.Data.Length < 4 ) )
				    return -1;  // unexpected response
                else
                    return CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, 2, 2 );
            }
        }
    }
}
