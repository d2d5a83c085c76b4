namespace WxCommunication
{
	/// <summary>
	/// Kind of link to the sensor. Each kind has one value; the other
	/// names the callers use for it are aliases of that value.
	/// </summary>
	public enum CommType
	{
		/// <summary>
		/// Serial port
		/// </summary>
		SERIAL,
		/// <summary>
		/// TCP/IP network
		/// </summary>
		INTERNET,
		/// <summary>
		/// Virtual sensor (simulator answering from a .vsf file)
		/// </summary>
		SIMULATOR,
		/// <summary>
		/// ST300 sensor
		/// </summary>
		ST300,

		DIRECTSERIAL = SERIAL,
		Serial = SERIAL,
		serial = SERIAL,

		NETWORK = INTERNET,
		Ethernet = INTERNET,
		TCP = INTERNET,
		network = INTERNET,

		SIMULATION = SIMULATOR,
		VirtualSensor = SIMULATOR,
		Virtual = SIMULATOR,
		virtual_sensor = SIMULATOR,
		MEMORY = SIMULATOR
	}
}
