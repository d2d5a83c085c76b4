namespace SSMXProtocol
{
	/// <summary>
	/// Sub IDs of the packets the sensor answers with.
	/// </summary>
	public class SSXOpcodes
	{
		/// <summary>
		/// The packets of an OutputStateWithTrackersGetMsg answer: the first holds the
		/// channel and zone states, the ones after it the trackers.
		/// </summary>
		public enum OutputStateMsgIDs
		{
			ChannelStates = 0x00,
			Trackers = 0x01
		}
	}
}
