using System;

namespace TelreRio
{
	/// <summary>
	/// One entry of an address book. As a line of an .abf file or a registry value
	/// (toString) it reads: Matrix,type,IP address,IP port,COM port,location,description
	/// </summary>
	public class AddressBookItem
	{
		/// <summary>
		/// Written as the first field of every line; the first field of a line that is read is
		/// never checked or kept.
		/// </summary>
		const string _product = "Matrix";

		public int _idx;
		private string _type;
		private string _ipAddress;
		private string _ipPort;
		private string _comPort;
		private string _location;
		private string _description;

		public AddressBookItem()
		{
			_idx = 0;
			_type = "Internet";
			_ipAddress = "";
			_ipPort = "";
			_comPort = "";
			_location = "";
			_description = "";
		}

		public AddressBookItem(string line) : this()
		{
			// the description is last, so it may hold commas
			string[] fields = line.Split(new char[] { ',' }, 7);
			// Prefilled with the defaults, so a short line keeps them for any fields it lacks. For
			// example "Matrix,Serial" gives type Serial and empty addresses.
			string[] values = new string[] { _product, _type, _ipAddress, _ipPort, _comPort, _location, _description };
			Array.Copy(fields, values, fields.Length);
			_type = values[1];
			_ipAddress = values[2];
			_ipPort = values[3];
			_comPort = values[4];
			_location = values[5];
			_description = values[6];
		}

		public string Id_Tag
		{
			get { return _ipAddress + "-" + _ipPort + "-" + _idx; }
		}

		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string IP_Address
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		public string IP_Port
		{
			get { return _ipPort; }
			set { _ipPort = value; }
		}

		public string COM_Port
		{
			get { return _comPort; }
			set { _comPort = value; }
		}

		public string Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// _idx is not written, so it is not kept across a save and reload.
		/// </summary>
		public string toString()
		{
			return _product + "," + _type + "," + _ipAddress + "," + _ipPort + "," + _comPort + "," + _location + "," + _description;
		}
	}
}
