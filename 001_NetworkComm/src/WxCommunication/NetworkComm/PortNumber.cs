using System;

namespace WxCommunication.NetworkComm
{
	/// <summary>
	/// Summary description for PortNumber.
	/// </summary>
	public class PortNumber
	{
		private string _portNumString;

		/// <summary>
		/// Default constructor for a network port sets port number to 0
		/// </summary>
		public PortNumber()
		{
			_portNumString = "0";
		}

		/// <summary>
		/// Constructor which creates a network port with the given port number string
		/// </summary>
		/// <param name="str">Port number</param>
		public PortNumber( string str )
		{
			_portNumString = str;
		}

		/// <summary>
		/// Gets and Sets the network port number
		/// </summary>
		public Int32 Port
		{
			get
			{
				// Parsed on every read, so a non-numeric string throws here when the port is used,
				// not when it is stored.
				return Int32.Parse( _portNumString );
			}
			set
			{
				_portNumString = value.ToString();
			}
		}
	}
}
