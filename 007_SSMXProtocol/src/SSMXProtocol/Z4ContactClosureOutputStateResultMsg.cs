/*
 * Reads a Z4 device's contact closure output states with message 0, exposing response data byte 1
 * as an integer.
 */
namespace SSMXProtocol
{

	public class Z4ContactClosureOutputStateResultMsg : SSXMsg
	{
		public Z4ContactClosureOutputStateResultMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = 0x00;
			RequestPacket.Payload.Access = AccessType.read;
			RequestPacket.Payload.Data = new byte[2];
		}
        
		public int ContactClosureStates
        {
            get
            {
				// Response data must already hold two bytes; the setter keeps only the low 8 bits.
				return ResponsePacket.Payload.Data[1];
            }
            set
            {
				ResponsePacket.Payload.Data[1] = (byte)value;
            }        
        }
	}
}
