namespace WxCommunication.NetworkComm
{
	/// <summary>
	/// Summary description for IPAddress.
	/// </summary>
	public class IPAddress
	{
		private string _ipAddrString;

		/// <summary>
		/// Initialize to 255.255.255.255, which is considered an 
		/// invalid address (but we can't throw exceptions -- user 
		/// will have to know not to have bad addresses. We can 
		/// validate the string and force to 255.255.255.255 at this point)
		/// </summary>
		public IPAddress()
		{
			_ipAddrString = "255.255.255.255";
		}

		/// <summary>
		/// Initialize the IPAddress object to some string 
		/// (which is expected to be in the form x.x.x.x)
		/// </summary>
		/// <param name="str"></param>
		public IPAddress( string str )
		{
			// Stored without validation. OpenPort connects by numeric address when the string
			// looks like a dotted quad, and otherwise treats it as a host name.
			_ipAddrString = str;
		}

		/// <summary>
		/// Get and Set the value of the IP Address string
		/// </summary>
		public string AddressString
		{
			get
			{
				return _ipAddrString;
			}
			set
			{
				_ipAddrString = value;
			}
		}

	}
}
