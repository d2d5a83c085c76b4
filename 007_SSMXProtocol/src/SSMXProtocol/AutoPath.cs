namespace SSMXProtocol
{
	/// <summary>
	/// The auto paths the sensor keeps (AutoPathGetMsg/AutoPathSetMsg, message 0x0C).
	/// </summary>
	public class AutoPath
	{
		/// <summary>
		/// The sub ID an AutoPathGetMsg starts with: the first auto lane
		/// (an indexed FetchSensorData then counts it through the lanes).
		/// </summary>
		public class AutoPathType
		{
			public const int Lane = 0x00;
		}
	}
}
