namespace Wx.libProtocol
{
	/// <summary>
	/// Sensor protocol versions ('Z' followed by the version digit)
	/// </summary>
	public enum Protocol
	{
		Z1,
		Z2,
		Z3,
		Z4
	}
}
