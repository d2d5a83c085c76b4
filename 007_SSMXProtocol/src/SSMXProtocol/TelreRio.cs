/*
 * Holds process-wide connection settings for serial, network and simulator links as static state,
 * loaded once from the current user's registry when the class is first used and written back by
 * SaveSettingsToRegistry. Three settings structs live in one array indexed serial, network and
 * virtual; the property accessors read and write their slot directly, and SettingsStruct picks the
 * slot for the active CommunicationType. The static constructor falls back to fixed defaults
 * wherever a stored value is absent or fails to convert. Because everything is static, all callers
 * share one copy, and property changes persist only after a save.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using WxCommunication;

using LorvoRa;

using System.IO.Ports;
using System.IO;

namespace SSMXProtocol
{
	/// <summary>
	/// Static variables for all Sensors that use TelreRio component
	/// Including the Sensor Scanner i.e. you only need one of these,
	/// so don't create multiple TelreRio components
	/// </summary>
	public static class TelreRio
	{
        private static bool _connectNow;
        private static bool _searchNow;

        /// <summary>
        /// Sizes _settingsStruct, so it must stay equal to the number of slot indexes below.
        /// </summary>
        private const int numCommTypes = 3;
        
        private static WxCommunication.CommType _commType;
        /// <summary>
        /// Slot indexes into _settingsStruct; each property that touches one link hard-codes one of
        /// these.
        /// </summary>
        private const int SerialIndex = 0;
        private const int NetworkIndex = 1;
        private const int VirtualIndex = 2;

        private static bool _advancedSerialSettings;
        private static bool _autoDetect;
        private static bool _autoBaud;

        private static string[] _portNames;

        /// <summary>
        /// The list of baud rates offered to callers; the constructor itself always picks BAUD_9K6.
        /// </summary>
        private static readonly WxCommunication.SerialComm.Baud[] _allowableBaudRates = { SerialComm.Baud.BAUD_9K6, SerialComm.Baud.BAUD_38K };

        /// <summary>
        /// Every slot is replaced in the static constructor before any field is assigned, so later
        /// field writes never hit an empty slot.
        /// </summary>
        private static WxCommunication.WxCommPort.WxCommSettingsStruct[] _settingsStruct = new WxCommunication.WxCommPort.WxCommSettingsStruct[numCommTypes]; // 0 = serial, 1 = net, 2 = virtual



        private static SearchType _searchType;

        /// <summary>
        /// Starts as an empty array so DeviceIDs never returns null before it is first set.
        /// </summary>
        private static int[] _deviceIDs = new int[0];

        /// <summary>
        /// Not read from or written to the registry, so it starts false in each process.
        /// </summary>
        private static bool _autoUpgrade;
        private static bool _broadcastUpgrade;

        /// <summary>
        /// Runs once, before the first member access; it builds the three structs first because
        /// every later step writes into them.
        /// </summary>
        static TelreRio()
		{
            BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
            
            _settingsStruct[SerialIndex] = new WxCommunication.WxCommPort.WxCommSettingsStruct(CommType.SERIAL);
            _settingsStruct[NetworkIndex] = new WxCommunication.WxCommPort.WxCommSettingsStruct(CommType.INTERNET);
            _settingsStruct[VirtualIndex] = new WxCommunication.WxCommPort.WxCommSettingsStruct(CommType.SIMULATOR);

            _connectNow = false;
            _searchNow = false;

            // retreive last settings from registry, if nothing found there will generate for you
            switch (registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,  SSXDriver.RegistryBaseKeyName + "COMM", "ConnectionType"))
            {
                case "Internet": _commType = CommType.INTERNET; break;
                case "Serial"  : _commType = CommType.SERIAL;   break;
                case "Simulator" : _commType = CommType.SIMULATOR; break;
                // Any other stored text, including none, selects serial; the strings match those
                // written by SaveSettingsToRegistry.
                default:           _commType = CommType.SERIAL; break;
            }

            // registry auto detect setting
            try
            {
                // Convert.ToBoolean on a string accepts only "True" or "False" in any case and
                // throws otherwise, which the catch turns into false.
                _autoDetect = Convert.ToBoolean(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + "COMM\\Serial", "AutoDetect"));
            }
            catch
            {
                _autoDetect = false;
            }

            // set the serial port string
            _portNames = System.IO.Ports.SerialPort.GetPortNames();

            _settingsStruct[SerialIndex]._portName = registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																		 SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
																		 "Port");

            // A saved name not among the ports present now stays in _portName as is; only the
            // placeholder words "AutoDetect" or "Search" also switch auto detect on.
            if (!_portNames.Contains(_settingsStruct[SerialIndex]._portName))
            {
                if (_settingsStruct[SerialIndex]._portName == "AutoDetect" ||_settingsStruct[SerialIndex]._portName == "Search")
                {
                    _autoDetect = true;
                }
            }
            
            try
            {
                // Falls back to 1000 when the stored text is not an integer.
                _settingsStruct[SerialIndex]._rxUserTimeout = Convert.ToInt32(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																								 SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
																								 "Timeout"));
            }
            catch
            {
                _settingsStruct[SerialIndex]._rxUserTimeout = 1000;
            }

            try
            {
                _advancedSerialSettings = Convert.ToBoolean(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																			   SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
																			   "Advanced"));
            }
            catch
            {
                _advancedSerialSettings = false;
            }

            // Both branches fix the serial baud at BAUD_9K6; the advanced branch also clears auto
            // baud, which is otherwise left at its default.
            if (_advancedSerialSettings)
            {
                // nothing else supported on x
                _settingsStruct[SerialIndex]._portBaud = SerialComm.Baud.BAUD_9K6;

                _autoBaud = false;
                
            }
            else
            {
                // nothing else supported on X
                _settingsStruct[SerialIndex]._portBaud = SerialComm.Baud.BAUD_9K6;
            }

            // setup comm settings
            _settingsStruct[SerialIndex]._targetNet = TargetNetwork.ASCII;
            _settingsStruct[NetworkIndex]._targetNet = TargetNetwork.ASCII;

            // Terminator and escape characters are zeroed for serial and network; the simulator
            // slot keeps whatever its constructor set.
            _settingsStruct[SerialIndex]._rxTerminator = 0;
            _settingsStruct[SerialIndex]._rxEscapeChar = 0;
            _settingsStruct[SerialIndex]._txTerminator = 0;
            _settingsStruct[SerialIndex]._txEscapeChar = 0;

            _settingsStruct[NetworkIndex]._rxTerminator = 0;
            _settingsStruct[NetworkIndex]._rxEscapeChar = 0;
            _settingsStruct[NetworkIndex]._txTerminator = 0;
            _settingsStruct[NetworkIndex]._txEscapeChar = 0;

            // The address is taken as stored, with no fallback.
            _settingsStruct[NetworkIndex]._netAddress.AddressString = registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																						 SSXDriver.RegistryBaseKeyName + "COMM\\Network",
																						 "IPAddress");
            try
            {
                _settingsStruct[NetworkIndex]._portNum.Port = Convert.ToInt32(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																								 SSXDriver.RegistryBaseKeyName + "COMM\\Network",
																								 "PortNumber"));
            }
            catch
            {
                // Port 10001 is used when the stored text is not an integer.
                _settingsStruct[NetworkIndex]._portNum.Port = 10001;
            }
            try
            {
                _settingsStruct[NetworkIndex]._rxUserTimeout = Convert.ToInt32(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																								  SSXDriver.RegistryBaseKeyName + "COMM\\Network",
																								  "Timeout"));
            }
            catch
            {
                _settingsStruct[NetworkIndex]._rxUserTimeout = 1000;
            }

            // nothing else supported on X
            _settingsStruct[NetworkIndex]._targetNet = TargetNetwork.ASCII;
            try
            {
                // Only the exact lowercase text "quick" selects the quick search; "Quick" or
                // anything else gives a full search.
                if (registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + "COMM", "SearchType") == "quick")
                {
                    _searchType = SearchType.quick;
                }
                else
                {
                    _searchType = SearchType.full;
                }
            }
            catch
            {
                _searchType = SearchType.full;
            }
            try
            {
                _broadcastUpgrade = Convert.ToBoolean(registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
																		 SSXDriver.RegistryBaseKeyName + "COMM",
																		 "BroadcastUpgrade"));
            }
            catch
            {
                _broadcastUpgrade = false;
            }

            // An empty or missing value triggers the derived default folder below.
            _virtualFilePath = registry.GetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                                                  SSXDriver.RegistryBaseKeyName + "Simulator",
                                                  "RecentSimulation");

            if (_virtualFilePath == null || _virtualFilePath == "")
            {
                string _path = "";

                if(BaseGlobals.FullFramework)
                {
                    // On the full framework the current directory is cut at the first "\Bin", or
                    // failing that "\bin"; e.g. "C:\App\Bin\Debug" becomes "C:\App", then
                    // "C:\App\Matrix Virtual Sensors". Other casings are not cut.
                    _path = Directory.GetCurrentDirectory();

                    if (_path.IndexOf(@"\Bin") >= 0)
                    {
                        int index = _path.IndexOf(@"\Bin", 0);
                        if (index >= 0)
                        {
                            _path = _path.Remove(index, _path.Length - index);
                        }
                    }
                    else if (_path.IndexOf(@"\bin") >= 0)
                    {
                        int index = _path.IndexOf(@"\bin", 0);
                        if (index >= 0)
                        {
                            _path = _path.Remove(index, _path.Length - index);
                        }
                    }
                }
                else
                {
                    // Without the full framework a fixed root folder is used instead of the
                    // working directory.
                    _path = "\\My Documents";
                }
               

                _path = Path.Combine(_path, "Matrix Virtual Sensors");

                _virtualFilePath = _path;
            }
        }

        public static bool ConnectNow
		{
			get { return _connectNow; }
			set { _connectNow = value; }
		}

		public static bool SearchNow
		{
			get { return _searchNow; }
			set { _searchNow = value; }
        }

        public static bool AutoUpgrade   
        {
            get { return _autoUpgrade; }
            set { _autoUpgrade = value; }
        }
        public static bool BroadcastUpgrade
        {
            get { return _broadcastUpgrade; }
            set { _broadcastUpgrade = value; }
        }
        public static CommType CommunicationType
        {
            get { return _commType; }
            set { _commType = value; }
        }

        /// <summary>
        /// Internet and serial map to their own slots; every other type, simulator included, maps
        /// to the virtual slot.
        /// </summary>
        public static WxCommunication.WxCommPort.WxCommSettingsStruct SettingsStruct
        {
            get
            {
                if (CommunicationType == CommType.INTERNET)
                {
                    return _settingsStruct[NetworkIndex];
                }
                else if (CommunicationType == CommType.SERIAL)
                {
                    return _settingsStruct[SerialIndex];
                }

                return _settingsStruct[VirtualIndex];

            }
        }

		public static string SerialPortName
        {
			// Strips a leading "//./" and any trailing ';'; e.g. a stored "//./COM3" reads back as
			// "COM3". Save uses this form, so the prefix is never written to the registry.
			get { return (_settingsStruct[SerialIndex]._portName.StartsWith("//./") ? _settingsStruct[SerialIndex]._portName.Substring(4) : _settingsStruct[SerialIndex]._portName).TrimEnd(';'); }
			// An unknown name is appended to the port list so CommPorts shows it; then the full
			// framework gets the "//./" prefix and other platforms get a trailing ':'. E.g. on the
			// full framework, setting "COM7" when it is absent adds "COM7" to the list and stores
			// "//./COM7".
			set 
            {
				_settingsStruct[SerialIndex]._portName = value;

                if (!_portNames.Contains(value))
                {
                    string[] availablePtorts = new string[_portNames.Length + 1];
                    {
                        int index = 0;
                        foreach (string portname in _portNames)
                        {
                            availablePtorts[index] = _portNames[index];
                            index++;
                        }

                        availablePtorts[index] = value;

                        _portNames = new string[availablePtorts.Length];
                        availablePtorts.CopyTo(_portNames,0);
                    }
                }

                // The prefix check stops a value that already starts with "//./" from getting it
                // twice.
                if (BaseGlobals.FullFramework && !_settingsStruct[SerialIndex]._portName.StartsWith("//./"))
                {
                    _settingsStruct[SerialIndex]._portName = "//./" + _settingsStruct[SerialIndex]._portName;
                }

                if (!BaseGlobals.FullFramework)
                {
                    _settingsStruct[SerialIndex]._portName += ":";
                }
			}
		}

		/// <summary>
		/// Port names captured when the class loaded, plus any added by the SerialPortName setter;
		/// the list is never re-read from the system.
		/// </summary>
		public static string[] CommPorts
		{
			get { return _portNames; }
		}

		public static int SerialTimeout
        {
			get { return _settingsStruct[SerialIndex]._rxUserTimeout; }
			set { _settingsStruct[SerialIndex]._rxUserTimeout = value; }
		}

		public static WxCommunication.SerialComm.Baud BaudRate
        {
			get { return _settingsStruct[SerialIndex]._portBaud; }
			set { _settingsStruct[SerialIndex]._portBaud = value; }
		}

		public static string IpAddress
        {
			get { return _settingsStruct[NetworkIndex]._netAddress.AddressString; }
			set { _settingsStruct[NetworkIndex]._netAddress.AddressString = value; }
		}

		public static int IpPort
        {
			get { return _settingsStruct[NetworkIndex]._portNum.Port; }
			set { _settingsStruct[NetworkIndex]._portNum.Port = value; }
		}

		public static int IpTimeout
        {
			get { return _settingsStruct[NetworkIndex]._rxUserTimeout; }
			set { _settingsStruct[NetworkIndex]._rxUserTimeout = value; }
		}

        public static SearchType SearchMethod
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        public static WxCommunication.SerialComm.Baud[] AllowableBaudRates
        {
            get { return _allowableBaudRates; }
        }

        /// <summary>
        /// The setter copies the elements, so later changes to the caller's array do not reach the
        /// stored IDs.
        /// </summary>
        public static int[] DeviceIDs
        {
            get { return TelreRio._deviceIDs; }
            set 
            {
                _deviceIDs = new int[value.Length];
                int index = 0;
                foreach(int aValue in value)
                {
                    _deviceIDs[index] = aValue;
                    index++;
                }

            }
        }

        public static bool AutoDetect
        {
            get { return _autoDetect; }
            set { _autoDetect = value; }
        }

        public static bool AutoBaud
        {
            get { return _autoBaud; }
            set { _autoBaud = value; }
        }

        public static bool AdvancedSettings
        {
            get { return _advancedSerialSettings; }
            set { _advancedSerialSettings = value; }
        }

        private static string _virtualFilePath;
        public static string VirtualFilePath
        {
            get
            {
                return _virtualFilePath;
            }
            set
            {
                _virtualFilePath = value;
            }
        }

        /// <summary>
        /// Writes each persisted setting under the current user in the same keys and text forms the
        /// static constructor reads, e.g. booleans as "True"/"False" and integers in decimal, so
        /// those values load back unchanged.
        /// </summary>
        public static void SaveSettingsToRegistry()
        {
            BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
            
            // Specify if the SS will search for sensors
            string s = "Serial";
            
            // These strings mirror the constructor's switch, so the connection type round-trips;
            // anything other than simulator or internet is saved as "Serial".
            if (CommunicationType == CommType.SIMULATOR)
            {
                s = "Simulator";
            }
            else if (CommunicationType == CommType.INTERNET)
            {
                s = "Internet";
            }
            
            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                               SSXDriver.RegistryBaseKeyName + "COMM",
                                                      "ConnectionType",
                                                      s.ToString());

            // Specify com port
            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                                            SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
                                                    "Port",
                                                    SerialPortName);

            // Specify whether auto detect is on 
            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                                            SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
                                                    "AutoDetect",
                                                    AutoDetect.ToString());

            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
                                                     "Timeout",
                                                     SerialTimeout.ToString());

            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "COMM\\Network",
                                                     "IPAddress",
                                                     IpAddress);

            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
													SSXDriver.RegistryBaseKeyName + "COMM\\Network",
                                                            "PortNumber",
                                                            IpPort.ToString());

			registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "COMM\\Network",
                                                     "Timeout",
                                                     IpTimeout.ToString());

			// The derived default folder is saved too once computed, so later runs load it as the
			// recent simulation path.
			registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "Simulator",
                                                     "RecentSimulation",
                                                     _virtualFilePath);

            // save search method
            string searchMethod = "full"; // can equal "full" or "quick"
            // Only SearchType.quick is written as "quick", matching the exact comparison done on
            // load.
            if (SearchMethod == SearchType.quick)
            {
                searchMethod = "quick";
            }

			registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "COMM",
                                                     "SearchType",
                                                     searchMethod);

            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                                            SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
                                                    "Advanced",
                                                    AdvancedSettings.ToString());

            registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
                                               SSXDriver.RegistryBaseKeyName + "COMM\\Serial",
                                                       "AutoBaud",
                                                       AutoBaud.ToString());


			registry.SetString((uint)RegistryHivePredef.HKEY_CURRENT_USER,
							               SSXDriver.RegistryBaseKeyName + "COMM",
                                                     "BroadcastUpgrade",
                                                     BroadcastUpgrade.ToString());
        }
	}
}
