namespace WxCommunication.NetworkComm
{
	/// <summary>
	/// Summary description for NetworkID.
	/// </summary>
	public class NetworkID
	{
		private string _nameString;

		/// <summary>
		/// Initialize to the string 'VOID'
		/// </summary>
		public NetworkID()
		{
			_nameString = "VOID";
		}

		/// <summary>
		/// Initialize with a preferred name
		/// </summary>
		/// <param name="str"></param>
		public NetworkID( string str )
		{
			// The name is only stored here. Nothing in this class reads it back.
			_nameString = str;
		}

		
	}
}
