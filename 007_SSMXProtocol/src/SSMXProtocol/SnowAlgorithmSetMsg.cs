/*
 * Builds a one-byte write request that turns the snow algorithm on or off. The setter writes 1 or
 * 0, and the getter treats any non-zero byte as true.
 */
namespace SSMXProtocol
{
	public class SnowAlgorithmSetMsg : SSXMsg
	{
		public SnowAlgorithmSetMsg() : base(Protocol.Z3)
		{
			RequestPacket.Payload.MsgID = 36;
			RequestPacket.Payload.MsgSubID = 255;

			RequestPacket.Payload.Access = AccessType.write;
			RequestPacket.Payload.Data = new byte[1];
		}

		public bool SnowAlgorithm
		{
			get
			{
				if (RequestPacket.Payload == null ||
				    RequestPacket.Payload.Data == null ||
				    RequestPacket.Payload.Data.Length != 1)
				{
					return false;
				}
				return (RequestPacket.Payload.Data[0] == 0 ? false : true);
			}
			set
			{
                // The byte array was allocated by the constructor, so the setter only writes into
                // it.
                if (value == true)
                    RequestPacket.Payload.Data[0] = 1;
                else
                    RequestPacket.Payload.Data[0] = 0;
			}
		}
	}
}
