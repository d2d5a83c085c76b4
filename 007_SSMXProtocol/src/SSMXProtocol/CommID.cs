namespace SSMXProtocol
{
	/// <summary>
	/// Comm IDs a message is sent to in place of the connected sensor's (SSXMsg.ChangeCommID).
	/// </summary>
	public enum CommID
	{
		Disabled = 0xFFFFFF     // stopping the data push: sent to every sensor on the line, as the other stop-push messages are
	}
}
