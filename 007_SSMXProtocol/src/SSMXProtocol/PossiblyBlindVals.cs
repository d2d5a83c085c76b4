namespace SSMXProtocol
{
	/// <summary>
	/// The sub ID of the blind-sensor message (0x25) that picks the possibly-blind failsafe
	/// (BlindSensorGetMsg/BlindSensorSetMsg.PossiblyBlindMsg; 0 is the blind-sensor failsafe).
	/// </summary>
	public enum PossiblyBlindVals
	{
		/// <summary>
		/// The only sub ID defined here.
		/// </summary>
		setPossiblyBlindFailsafe = 0x01
	}
}
