/*
 * Reads whether the snow algorithm is on: a one-byte reply where any non-zero value means true. A
 * missing reply or a reply of another length reads as false.
 */
namespace SSMXProtocol
{
	public class SnowAlgorithmGetMsg : SSXMsg
	{
		public SnowAlgorithmGetMsg() : base(Protocol.Z3)
		{
			RequestPacket.Payload.MsgID = 36;
			RequestPacket.Payload.MsgSubID = 255;
			RequestPacket.Payload.Access = AccessType.read;
		}

		public bool SnowAlgorithm
		{
			get
			{
				if (ResponsePacket.Payload == null ||
				    ResponsePacket.Payload.Data == null ||
				    ResponsePacket.Payload.Data.Length != 1)
				{
					return false;
				}
				return (ResponsePacket.Payload.Data[0] == 0 ? false : true);
			}
		}
	}
}
