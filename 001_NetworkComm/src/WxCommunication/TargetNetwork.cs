namespace WxCommunication
{
	/// <summary>
	/// Kind of network the port talks to
	/// </summary>
	public enum TargetNetwork
	{
		ASCII
	}
}
