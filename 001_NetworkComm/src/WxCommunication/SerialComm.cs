namespace WxCommunication
{
	/// <summary>
	/// Serial port settings
	/// </summary>
	public class SerialComm
	{
		/// <summary>
		/// Serial baud rates; the value is the rate in bits per second
		/// </summary>
		public enum Baud
		{
			BAUD_9K6 = 9600,
			BAUD_38K = 38400,

			_9600 = BAUD_9K6
		}
	}
}
