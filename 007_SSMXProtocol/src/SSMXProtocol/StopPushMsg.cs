/*
 * Builds a Protocol.Z4 request with a two-byte duration, which it moves in and out of the payload
 * through a temporary array. It has the same layout as the stop-all message but a different
 * message ID.
 */
namespace SSMXProtocol
{
	public class StopPushMsg : SSXMsg
	{
		public StopPushMsg() : base(Protocol.Z4)
		{
			RequestPacket.Payload.MsgID = 3;
			RequestPacket.Payload.Data = new byte[2];
		}

		/// <summary>
		/// Gives -1 when the payload is missing.
		/// </summary>
		public int Duration
		{
			get
			{
				if (RequestPacket.Payload == null)
				{
					return -1;
				}
				else
				{
					byte[] data = new byte[2];
					data[0] = RequestPacket.Payload.Data[0];
					data[1] = RequestPacket.Payload.Data[1];
					return CreateInt(data, 0, 2);
				}
			}
			set       //set data
			{
				byte[] data = new byte[2];
				data = StoreBytesToBuffer(data, 0, 2, value);
				RequestPacket.Payload.Data[0] = data[0];
				RequestPacket.Payload.Data[1] = data[1];
			}
		}
	}
}
