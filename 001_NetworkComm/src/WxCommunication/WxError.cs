namespace WxCommunication
{
	/// <summary>
	/// Errors reported by the communication ports. The numbers are the
	/// WXERR codes that SSMXProtocol.CommErrors turns into text.
	/// </summary>
	public enum WxError
	{
		WXERR_SUCCESS = 0,
		WXERR_NO_ERROR = WXERR_SUCCESS,
		WXERR_SERIALPORT_CLOSED = 1000,
		WXERR_RXBUFFER_TOOSMALL = 1001,
		WXERR_SERIALPORT_TIMEOUT = 1002,
		WXERR_BUFFER_DATA_OVERWRITE = 1003,
		WXERR_NETWORKPORT_CLOSED = 1018,
		WXERR_NETWORKPORT_TIMEOUT = 1019,
		WXERR_NETWORKPORT_ERROR = 1027,
		WXERR_SERIALPORT_UNAVAILABLE = 1028
	}
}
