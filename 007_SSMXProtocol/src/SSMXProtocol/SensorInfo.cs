/*
 * Keeps a local copy of one radar sensor's identity, versions, lanes, zones, channels, settings
 * and threshold grid, and moves that state between the sensor, this object and configuration
 * files. Get methods send request messages through Communicate and copy the replies into the
 * private fields. The single-item Set methods send first and change the local lists only when the
 * send succeeds. The Supports object, rebuilt from the DSP version, decides which messages and
 * file keys apply, so version info should be read before configuration work; GetConfig does this
 * itself. SaveConfigToFile writes the local state to a tagged file, LoadSensorConfig and
 * RestoreSensor push file or other-object state into the sensor, and SaveToFlash commits the
 * result.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using SSMCommon;

#endregion

namespace SSMXProtocol
{
    /// <summary>
    /// General information about a SSX Sensor
    /// </summary>
    public class SensorInfo
    {
        /// <summary>
        /// Sizes of the lists built by the constructors and LoadDefaults: 10 lanes, 16 zones and 16
        /// channels, with IDs equal to their index. Sensors without 16-zone or 16-channel support
        /// only use the first 8 zones and 4 channels; the remaining entries are blank placeholders.
        /// </summary>
        public const int MAX_LANES = 10;
        public const int MAX_ZONES = 16;
        public const int MAX_CHANNELS = 16;
        /// <summary>
        /// Limits and defaults applied when loading or restoring. A loaded height under 10 is
        /// raised to 10, and response delays under 10 are raised to 10. A loaded washout outside
        /// 4..60 falls back to 15. Pulse widths outside 0.1..10 leave the 0.2 default in Settings.
        /// RestoreSensor only sends response delays when both are under 1000.
        /// </summary>
        public const double minSensorHeight = 10;
        public const int minResponseDelay = 10;
        public const int minWashoutTime = 4;
        public const int maxWashoutTime = 60;
        public const int maxResponseDelay = 1000;
        public const int defaultWashoutTime = 15;
        public const double defaultPulseChannelWidth = 0.2;
        public const double maxPulseChannelWidth = 10;
        public const double minPulseChannelWidth = 0.1;
        /// <summary>
        /// With zero retries, the body of each retry loop after a Communicate call never runs, so
        /// each request guarded by such a loop is sent once. Raising this value makes those loops
        /// resend a failed request up to that many more times.
        /// </summary>
        private const int MAX_RETRIES = 0;

        #region Private Members

        /// <summary>
        /// Address used through ChangeCommID by most request messages built in this class.
        /// </summary>
        private int _sensorID;
        /// <summary>
        /// DSP code date; Supports is built from it, and many messages take it as a constructor
        /// argument, so it must be current before configuration messages are built.
        /// </summary>
        private DateTime _dspVersion;
        private VersionInfoStruct _algorithmVersion;
        private VersionInfoStruct _fpgaVersion;
        private VersionInfoStruct _fpaaVersion;
        /// <summary>
        /// Set by GetVersionInfo from the major, minor and build numbers, and by a virtual
        /// LoadSensorConfig from SSXDriver.SSMSystemVersion; SaveConfigToFile writes its ToString()
        /// as FirmwareVersion.
        /// </summary>
        private SensorVersion _sensorVersion;
        /// <summary>
        /// Set by GetVersionInfo only when Supports.NewFpaa is true, from a separate IsNewFpaaMsg
        /// query; otherwise it keeps its previous value.
        /// </summary>
        private bool _isNewFpaa;
        private string _serialNumber;
        /// <summary>
        /// Feature table for this sensor: re-evaluated whenever the DSP version or serial number
        /// changes through the setters, GetVersionInfo or a virtual load.
        /// </summary>
        private SensorSupport _sensorSupport;
        /// <summary>
        /// Both flags start false. _versionInfoRetrieved lets GetConfig skip the version query.
        /// _configurationRetrieved lets SaveConfigToFile skip GetConfig, and it is set after a
        /// successful GetConfig, RestoreSensor, LoadSensorConfig or LoadDefaults.
        /// </summary>
        private bool _versionInfoRetrieved;
        private bool _configurationRetrieved;
        /// <summary>
        /// These lists are replaced wholesale by GetConfig, LoadSensorConfig, LoadDefaults and the
        /// public setters, so a caller holding an earlier list reference keeps the old list.
        /// </summary>
        private List<Lane> _lanes;
        private List<Channel> _channels;
        private List<Zone> _zones;
        /// <summary>
        /// Replaced by the reply's settings object on the one-message GetConfig path; elsewhere its
        /// properties are updated in place.
        /// </summary>
        private SensorSettings _sensorSettings;
        /// <summary>
        /// Path of the simulator tracker log. It is written only on virtual saves and read on
        /// virtual loads; on load, a path starting with "..\" is rebased onto the config file's
        /// folder.
        /// </summary>
        private string _trackerLogFile;
        private string _virtualFile;

        /// <summary>
        /// Default heights used by LoadDefaults: 20 when the DSP version is at least
        /// SensorSupport.v120, otherwise 15.
        /// </summary>
        private const double _defaultSensorHeightFt = 20.0;
        private const double _defaultPrev120Height = 15.0;
        /// <summary>
        /// Filled lazily by the DspHardware and RfHardware getters, or by calling
        /// GetDspHardwareInfo and GetRfHardwareInfo directly.
        /// </summary>
        private HardwareVersion _dspHardware;
        private HardwareVersion _rfHardware;
        /// <summary>
        /// One coefficient per beam, sized NumBeams. GetAntennaCoefficients replaces the whole
        /// array with the reply's array rather than filling this one.
        /// </summary>
        private float[] _antCoefficients;

        #endregion

        /// <summary>
        /// The threshold grid is NumBeams rows of NumRangeBins values, 16 by 80. GetThresholds
        /// reads one row per beam message, and the file key MotionThresholdN holds row N joined by
        /// colons.
        /// </summary>
        public const int NumBeams = 16;
        public const int NumRangeBins = 80;

        #region Public Members

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="sensorID">ID of the sensor</param>
        public SensorInfo(int sensorID)
        {
            // Builds blank lanes, channels and zones whose IDs equal their list index, so SetLane,
            // SetZone and SetChannel find a slot to replace by ID before any configuration is
            // read.
            _sensorID = sensorID;

            _lanes = new List<Lane>();
            for (int i = 0; i < MAX_LANES; i++)
            {
                Lane newLane = new Lane();
                newLane.ID = i;
                _lanes.Add(newLane);
            }

            _channels = new List<Channel>();
            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                Channel myChannel = new Channel();
                myChannel.ID = i;
                _channels.Add(myChannel);
            }

            _zones = new List<Zone>();
            for (int i = 0; i < MAX_ZONES; i++)
            {
                Zone myZone = new Zone();
                myZone.ID = i;
                _zones.Add(myZone);
            }

            // Both start false, so the first GetConfig or SaveConfigToFile reads the version and
            // configuration from the sensor.
            _versionInfoRetrieved = false;
            _configurationRetrieved = false;

            // Supports is built from this fixed date until GetVersionInfo or the DspVersion setter
            // replaces it with the version the sensor reports.
            _dspVersion = new DateTime(2000, 1, 1);

            // Supports is created from the date set just above and is later updated through its
            // VersionInfo property, not recreated.
            _sensorSupport = new SensorSupport(_dspVersion);
            _dspHardware = new HardwareVersion();
            _rfHardware = new HardwareVersion();

            _sensorSettings = new SensorSettings();
            // Zero-filled until GetAntennaCoefficients succeeds.
            _antCoefficients = new float[NumBeams];
        }

        /// <summary>
        /// Constructor for a simulated sensor backed by a file. It builds the same blank lists, but
        /// takes the DSP version from SSXDriver.SensorDspCodeVersion, and ID stays at the default 0
        /// until LoadSensorConfig reads SensorID.
        /// </summary>
        public SensorInfo(string virtualFile)
        {
            _lanes = new List<Lane>();
            for (int i = 0; i < MAX_LANES; i++)
            {
                Lane newLane = new Lane();
                newLane.ID = i;
                _lanes.Add(newLane);
            }

            _channels = new List<Channel>();
            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                Channel myChannel = new Channel();
                myChannel.ID = i;
                _channels.Add(myChannel);
            }

            _zones = new List<Zone>();
            for (int i = 0; i < MAX_ZONES; i++)
            {
                Zone myZone = new Zone();
                myZone.ID = i;
                _zones.Add(myZone);
            }

            _versionInfoRetrieved = false;
            _configurationRetrieved = false;

            // Taking the driver's DSP version here means Supports reflects that version's features
            // immediately, without a GetVersionInfo exchange.
            _dspVersion = SSXDriver.SensorDspCodeVersion;

            _sensorSupport = new SensorSupport(_dspVersion);
            _dspHardware = new HardwareVersion();
            _rfHardware = new HardwareVersion();

            _sensorSettings = new SensorSettings();
            _antCoefficients = new float[NumBeams];
            _virtualFile = virtualFile;
        }

        public string CommPort { get; set; }

        /// <summary>
        /// Gets the Sensor's ID value. Use GetId() when this value is not synchronized with the sensor settings
        /// </summary>
        public int ID
        {
            get { return _sensorID; }
            set { _sensorID = value; }
        }

        /// <summary>
        /// Gets/Sets the Sensor's serial number. Additionally validates supported protocols
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                // Recomputes RailSensor from the new serial and pushes it into Supports, so
                // rail-dependent feature checks follow the serial; the value must satisfy
                // RailSensor's length rule or this setter throws.
                _sensorSupport.RailSensor = RailSensor;
            }
        }

        public string TrackerLogFile
        {
            get { return _trackerLogFile; }
            set { _trackerLogFile = value; }
        }

        public string VirtualFile
        {
            get { return _virtualFile; }
            set { _virtualFile = value; }
        }


        /// <summary>
        /// Gets the Sensor Protocol Support
        /// </summary>
        public SensorSupport Supports
        {
            // Consulted before most optional messages and file keys; its answers change when
            // DspVersion, GetVersionInfo, a virtual load or SerialNumber update it.
            get { return _sensorSupport; }
        }

        /// <summary>
        /// Gets/Sets Channel List
        /// </summary>
        public List<Channel> Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        /// <summary>
        /// Gets/Sets Zone List
        /// </summary>
        public List<Zone> Zones
        {
            get { return _zones; }
            set { _zones = value; }
        }

        /// <summary>
        /// Gets/Sets Lanes List
        /// </summary>
        public List<Lane> Lanes
        {
            get { return _lanes; }
            set { _lanes = value; }
        }

        /// <summary>
        /// Gets Antenna Coefficients
        /// </summary>
        public float[] AntennaCoefficients
        {
            // Returns the current array reference, which GetAntennaCoefficients may replace, so
            // callers should read it again after a refresh.
            get { return _antCoefficients; }
        }

        /// <summary>
        /// Gets Sensor Settings
        /// </summary>
        public SensorSettings Settings
        {
            // No setter; GetConfig's one-message path and a virtual load are the places that
            // change it, the first by replacing the object.
            get { return _sensorSettings; }
        }

        /// <summary>
        /// Gets/Sets Sensor Software Version Number
        /// </summary>
        public SensorVersion Version
        {
            get { return _sensorVersion; }
            set { _sensorVersion = value; }
        }

        /// <summary>
        /// Gets/Sets Sensor DSP Version Number
        /// </summary>
        public DateTime DspVersion
        {
            get { return _dspVersion; }
            set
            {
                _dspVersion = value;
                // Keeps Supports in step with the new version, so feature checks made afterwards
                // use it.
                _sensorSupport.VersionInfo = _dspVersion;
            }
        }

        /// <summary>
        /// Gets/Sets Algorithm Software Version Number
        /// </summary>
        public VersionInfoStruct AlgorithmVersion
        {
            get { return _algorithmVersion; }
            set { _algorithmVersion = value; }
        }

        /// <summary>
        /// Gets/Sets FPGA DSP Version Number
        /// </summary>
        public VersionInfoStruct FpgaVersion
        {
            get { return _fpgaVersion; }
            set { _fpgaVersion = value; }
        }

        /// <summary>
        /// Gets/Sets FPAA DSP Version Number
        /// </summary>
        public VersionInfoStruct FpaaVersion
        {
            get { return _fpaaVersion; }
            set { _fpaaVersion = value; }
        }

        /// <summary>
        /// Gets/Sets If FPAA is a new or old version of code
        /// </summary>
        public bool IsNewFpaa
        {
            // Only meaningful after GetVersionInfo ran on firmware where Supports.NewFpaa is true.
            get { return _isNewFpaa; }
            set { _isNewFpaa = value; }
        }

        /// <summary>
        /// Gets the DSP hardware version
        /// </summary>
        public HardwareVersion DspHardware
        {
            get
            {
                // A build date whose year, month and day are all zero is treated as not yet read,
                // so the DSP board info is fetched on first access. If GetDspHardwareInfo fails,
                // the zeros remain and the next read tries again.
                if (_dspHardware.BuildDate.year == 0
                    && _dspHardware.BuildDate.month == 0
                    && _dspHardware.BuildDate.day == 0)
                {
                    GetDspHardwareInfo();
                }
                return _dspHardware;
            }
        }

        /// <summary>
        /// Gets the RF hardware version
        /// </summary>
        public HardwareVersion RfHardware
        {
            get
            {
                // Same lazy fetch as DspHardware, using the RF board query.
                if (_rfHardware.BuildDate.year == 0
                    && _rfHardware.BuildDate.month == 0
                    && _rfHardware.BuildDate.day == 0)
                {
                    GetRfHardwareInfo();
                }
                return _rfHardware;
            }
        }

        /// <summary>
        /// Gets/Sets configuration received status
        /// </summary>
        public bool ConfigurationReceived
        {
            // Set by the configuration-loading methods on success and also writable by callers;
            // SaveConfigToFile trusts it to skip GetConfig.
            get { return _configurationRetrieved; }
            set { _configurationRetrieved = value; }
        }

        /// <summary>
        /// Cleared only by callers; GetConfig skips the version query while it is true.
        /// </summary>
        public bool VersionInfoReceived
        {
            get { return _versionInfoRetrieved; }
            set { _versionInfoRetrieved = value; }
        }

        public bool RailSensor
        {
            // Compares the first SSXDriver.ProductModel.Length characters of the serial with
            // "SS300". Substring throws when _serialNumber is null or shorter than that length, so
            // the serial must be set before this is read.
            get { return _serialNumber.Substring(0, SSXDriver.ProductModel.Length).Equals("SS300"); }
        }

        /// <summary>
        /// Get Sensor's configuration 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetLanes()
        {
            bool success = false;
            int retries;

            // The list is created if a caller set Lanes to null, then emptied. On failure it holds
            // only the lanes read before the failing one.
            if (_lanes == null)
            {
                _lanes = new List<Lane>();
            }
            _lanes.Clear();

            PhaseMapGetMsg phaseMsg = new PhaseMapGetMsg();
            // The phase map is read first because each lane read below takes its protected and
            // permissive phase from index i of this reply. A failed phase-map read ends the method
            // before any lane is requested.
            if (this.Supports.PhaseMap)
            {
                phaseMsg.ChangeCommID = ID;
                success = phaseMsg.Communicate();
                retries = 0;
                while (!success && retries < MAX_RETRIES)
                {
                    retries++;
                    success = phaseMsg.Communicate();
                }
                if (!success)
                {
                    // Returns false without requesting lanes, leaving the list empty.
                    return success;
                }
            }

            //Request each lane
            for (int i = 0; i < MAX_LANES; i++)
            {
                //Request lane count
                retries = 0;
                // Lane i is fetched by its index 0..9 with its own saved-path message addressed to
                // _sensorID.
                SavedPathGetMsg lanesMsg = new SavedPathGetMsg(i);
                lanesMsg.ChangeCommID = _sensorID;
                success = lanesMsg.Communicate();
                while (!success && retries < MAX_RETRIES)
                {
                    retries++;
                    success = lanesMsg.Communicate();
                }
                Lane theLane = lanesMsg.Lane;
                // Phases are copied onto the reply's lane before the success check, but only a
                // successful lane is added to the list.
                theLane.ProtectedPhase = phaseMsg.ProtectedPhases[i];
                theLane.PermissivePhase = phaseMsg.PermissivePhases[i];

                // The first failing lane stops the loop, so later lanes are not requested and
                // false is returned.
                if (!success)
                {
                    break;
                }
                _lanes.Add(theLane.Copy());
            }
            // True only when the last lane, index 9, was read.
            return success;
        }

        /// <summary>
        /// Sets Sensor's lanes
        /// </summary>
        /// <param name="lane">Lane to set at</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetLane(Lane lane)
        {
            bool success = true;
            int laneID = lane.ID;
            // updateAt counts the entries before the one whose ID matches. With IDs 0..9, a lane
            // with ID 3 gives 3. An unknown ID such as 12 runs to the end, leaving updateAt equal
            // to Count, and a successful send then appends the lane.
            int updateAt = 0;
            int retries = 0;
            //Set the lanes
            for (int i = 0; i < _lanes.Count; i++)
            {
                if (_lanes[i].ID == laneID)
                {
                    break;
                }
                updateAt++;
            }

            // The lane is sent addressed by its own ID, whatever its position in the local list.
            SavedPathSetMsg laneMsg = new SavedPathSetMsg(laneID);
            laneMsg.ChangeCommID = ID;
            laneMsg.Lane = lane;
            success = laneMsg.Communicate();
            while (!success && retries < MAX_RETRIES)
            {
                retries++;
                success = laneMsg.Communicate();
            }
            // The local list changes only after the sensor accepted the lane, and then stores
            // lane.Copy() rather than the caller's object.
            if (success)
            {
                if (updateAt < _lanes.Count)
                {
                    _lanes[updateAt] = lane.Copy();
                }
                else
                {
                    //New lane added
                    _lanes.Add(lane.Copy());
                }
            }
            return success;
        }

        /// <summary>
        /// Set lanes in sensor
        /// </summary>
        /// <param name="lanes">List of lanes to set in the sensor</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetLanes(List<Lane> lanes)
        {
            // Sends the lanes in list order through SetLane and stops at the first failure. The
            // phase map is written only when every lane went through. The list must hold at most
            // MAX_LANES entries, because index i writes into 10-slot phase arrays.
            bool success = true;

            // Slots for lanes not in the list stay 0 in the phase map that is sent.
            int[] protectedPhases = new int[MAX_LANES];
            int[] permissivePhases = new int[MAX_LANES];

            for (int i = 0; i < lanes.Count; i++)
            {
                protectedPhases[i] = lanes[i].ProtectedPhase;
                permissivePhases[i] = lanes[i].PermissivePhase;
                success = SetLane(lanes[i]);
                if (!success)
                {
                    break;
                }
            }

            // The phase map goes out once, after all lanes, carrying the phases collected from the
            // list in order.
            if (Supports.PhaseMap && success)
            {
                PhaseMapSetMsg phaseMsg = new PhaseMapSetMsg();
                phaseMsg.ChangeCommID = ID;
                phaseMsg.ProtectedPhases = protectedPhases;
                phaseMsg.PermissivePhases = permissivePhases;
                success = phaseMsg.Communicate();
            }

            return success;
        }

        public bool SetPhaseMap(List<Lane> lanes)
        {
            // Sends only the phase map, built from at most the first MAX_LANES lanes in list
            // order. Lanes past the tenth are ignored, unfilled slots stay 0, and the local lanes
            // are not updated.
            bool success = true;

            int[] protectedPhases = new int[MAX_LANES];
            int[] permissivePhases = new int[MAX_LANES];

            for (int i = 0; i < lanes.Count; i++)
            {
                if (i < protectedPhases.Length)
                {
                    protectedPhases[i] = lanes[i].ProtectedPhase;
                    permissivePhases[i] = lanes[i].PermissivePhase;
                    if (!success)
                    {
                        break;
                    }
                }
            }

            // Without phase-map support nothing is sent and true is returned.
            if (Supports.PhaseMap && success)
            {
                PhaseMapSetMsg phaseMsg = new PhaseMapSetMsg();
                phaseMsg.ChangeCommID = ID;
                phaseMsg.ProtectedPhases = protectedPhases;
                phaseMsg.PermissivePhases = permissivePhases;
                success = phaseMsg.Communicate();
            }

            return success;
        }

        /// <summary>
        /// Gets the Sensor's Zones
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetZones()
        {
            bool success = false;
            int retries;

            // Rebuilds the list in ID order. Without Supports.Zones16 only zones 0..7 are
            // requested, and zones 8..15 are added as blank zones carrying their ID, so the list
            // keeps 16 entries. A failed request stops the loop and leaves fewer entries.
            if (_zones == null)
            {
                _zones = new List<Zone>();
            }
            _zones.Clear();

            Zone theZone;
            //Request each zone
            for (int i = 0; i < MAX_ZONES; i++)
            {
                if (this.Supports.Zones16 || i < 8)
                {
                    retries = 0;
                    ZoneConfigGetMsg zoneCfgMsg = new ZoneConfigGetMsg(i, this.DspVersion);
                    zoneCfgMsg.ChangeCommID = _sensorID;
                    success = zoneCfgMsg.Communicate();
                    while (!success && retries < MAX_RETRIES)
                    {
                        retries++;
                        success = zoneCfgMsg.Communicate();
                    }

                    // The zone is taken from the reply before the success check, but it is only
                    // added when the read succeeded.
                    theZone = zoneCfgMsg.Zone;

                    if (!success)
                    {
                        break;
                    }
                    _zones.Add(theZone.Copy());
                }
                else
                {
                    // Blank zones keep positions 8..15 filled so that list index still equals zone
                    // ID.
                    theZone = new Zone();
                    theZone.ID = i;
                    _zones.Add(theZone.Copy());
                }
            }
            // Reports the last real zone request made, since blank entries do not change success.
            return success;
        }

        /// <summary>
        /// Sets Sensor's zones
        /// </summary>
        /// <param name="zone">Zone to set at</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetZone(Zone zone)
        {
            bool success = true;
            int retries = 0;
            int zoneID = zone.ID;
            // Same slot search as SetLane: updateAt ends at the matching ID's position, or at
            // Count when no entry has that ID, in which case a successful send appends the zone.
            int updateAt = 0;
            //Set the zones
            for (int i = 0; i < _zones.Count; i++)
            {
                if (_zones[i].ID == zoneID)
                {
                    break;
                }
                updateAt++;
            }

            // The zone message is addressed by the zone's ID and built with the current DSP
            // version.
            ZoneConfigSetMsg zoneCfgMsg = new ZoneConfigSetMsg(zoneID, this.DspVersion);
            zoneCfgMsg.ChangeCommID = ID;
            zoneCfgMsg.Zone = zone;
            success = zoneCfgMsg.Communicate();
            while (!success && retries < MAX_RETRIES)
            {
                retries++;
                zoneCfgMsg.Communicate();
            }

            // Only an accepted zone replaces the local entry, stored as zone.Copy().
            if (success)
            {
                if (updateAt < _zones.Count)
                {
                    _zones[updateAt] = zone.Copy();
                }
                else
                {
                    //New zone added
                    _zones.Add(zone.Copy());
                }
            }
            return success;
        }

        /// <summary>
        /// Set zones in sensor
        /// </summary>
        /// <param name="zones">List of zones to set in the sensor</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetZones(List<Zone> zones)
        {
            // Sends zones in list order, skipping positions 8 and above when 16-zone support is
            // missing. The limit uses the list position, not the zone's ID, and the first failure
            // stops the loop.
            bool success = true;

            for (int i = 0; i < zones.Count; i++)
            {
                if (Supports.Zones16 || i < 8)
                {
                    success = SetZone(zones[i]);
                    if (!success)
                    {
                        break;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Gets the Sensor's Sensor Channels
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetChannels()
        {
            bool success = false;
            int retries;

            // Creates the list only if a caller set Channels to null; otherwise it is emptied
            // before the reads.
            if (_channels == null)
            {
                _channels = new List<Channel>();
            }
            else
            {
                _channels.Clear();
            }

            Channel theChannel;
            //Request each channel
            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                // Without Supports.Channel16 only channels 0..3 are requested; channels 4..15
                // become blank entries with their ID, so the list keeps 16 entries unless a read
                // fails.
                if (this.Supports.Channel16 || i < 4)
                {
                    retries = 0;
                    ChannelConfigGetMsg chanCfgMsg = new ChannelConfigGetMsg(i, this.DspVersion);
                    chanCfgMsg.ChangeCommID = _sensorID;
                    success = chanCfgMsg.Communicate();
                    while (!success && retries < MAX_RETRIES)
                    {
                        retries++;
                        success = chanCfgMsg.Communicate();
                    }

                    theChannel = chanCfgMsg.Channel;

                    // When speed filters are supported, a second request per channel reads its
                    // speed range. A failure there also ends the loop, and the range is copied
                    // onto the channel before that check.
                    if (Supports.ChannelSpeedFilters && success)
                    {
                        ChannelSpeedGetMsg speedMsg = new ChannelSpeedGetMsg(i);
                        speedMsg.ChangeCommID = ID;
                        success = speedMsg.Communicate();
                        retries = 0;
                        while (!success && retries < MAX_RETRIES)
                        {
                            retries++;
                            success = speedMsg.Communicate();
                        }
                        theChannel.MinSpeed = speedMsg.MinSpeed;
                        theChannel.MaxSpeed = speedMsg.MaxSpeed;
                    }

                    if (!success)
                    {
                        break;
                    }
                    _channels.Add(theChannel.Copy());
                }
                else
                {
                    // Blank channels keep list index equal to channel ID for the positions the
                    // sensor does not have.
                    theChannel = new Channel();
                    theChannel.ID = i;
                    _channels.Add(theChannel.Copy());
                }
            }

            return success;
        }

        /// <summary>
        /// Sets Sensor's channels
        /// </summary>
        /// <param name="channel">Channel to set at</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetChannel(Channel channel)
        {
            bool success = true;
            int retries = 0;
            int chanID = channel.ID;
            // Same slot search as SetLane: no matching ID leaves updateAt at Count, and a
            // successful send appends.
            int updateAt = 0;
            //Set the channels
            for (int i = 0; i < _channels.Count; i++)
            {
                if (_channels[i].ID == chanID)
                {
                    break;
                }
                updateAt++;
            }

            // The configuration is sent first; the speed range follows in its own message when the
            // firmware supports speed filters.
            ChannelConfigSetMsg chanCfgMsg = new ChannelConfigSetMsg(chanID, DspVersion);
            chanCfgMsg.ChangeCommID = ID;
            chanCfgMsg.Channel = channel;

            success = chanCfgMsg.Communicate();
            retries = 0;
            while (!success && retries < MAX_RETRIES)
            {
                retries++;
                success = chanCfgMsg.Communicate();
            }
            if (Supports.ChannelSpeedFilters)
            {
                ChannelSpeedSetMsg speedMsg = new ChannelSpeedSetMsg(chanID);
                speedMsg.ChangeCommID = ID;
                speedMsg.MinSpeed = channel.MinSpeed;
                speedMsg.MaxSpeed = channel.MaxSpeed;
                success = speedMsg.Communicate();
                retries = 0;
                while (!success && retries < MAX_RETRIES)
                {
                    retries++;
                    success = speedMsg.Communicate();
                }
            }

            // The local entry is replaced by channel.Copy() only when the final send succeeded.
            if (success)
            {
                if (updateAt < _channels.Count)
                {
                    _channels[updateAt] = channel.Copy();
                }
                else
                {
                    //New channel added
                    _channels.Add(channel.Copy());
                }
            }
            return success;
        }

        /// <summary>
        /// Set Channels in sensor
        /// </summary>
        /// <param name="channels">List of Channels to set in the sensor</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetChannels(List<Channel> channels)
        {
            // Channels are sent in list order, limited to positions 0..3 without Channel16, and
            // the first failure stops the loop.
            bool success = true;

            for (int i = 0; i < channels.Count; i++)
            {
                if (Supports.Channel16 || i < 4)
                {
                    success = SetChannel(channels[i]);
                    if (!success)
                    {
                        break;
                    }
                }
            }

            return success;
        }

        public bool GetDspHardwareInfo()
        {
            // Copies the build date, serial number and two expansion strings from one reply into
            // _dspHardware. On failure the old values stay, including an all-zero date, which
            // makes DspHardware try again.
            bool success = true;
            DSPHardwareInformationGetMsg dspMsg = new DSPHardwareInformationGetMsg();
            if (dspMsg.Communicate())
            {
                //Set the DSP Version Hardware info
                _dspHardware.BuildDate = dspMsg.DSPVersionBuildDate;
                _dspHardware.SerialNumber = dspMsg.DSPSerialNumber;
                _dspHardware.Expansion1 = dspMsg.DSPExpansionStr1;
                _dspHardware.Expansion2 = dspMsg.DSPExpansionStr2;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public bool GetAntennaCoefficients()
        {
            bool success = true;
            AntennaCoefficientsGetMsg antMsg = new AntennaCoefficientsGetMsg();
            // On success the array reference becomes the reply's array; on failure the previous
            // array is kept.
            if (antMsg.Communicate())
            {
                //Set the Antenna Coefficients
                _antCoefficients = antMsg.AntennaCoefficients;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public bool GetRfHardwareInfo()
        {
            bool success = true;
            // Same pattern as GetDspHardwareInfo for the RF board, filling _rfHardware.
            RFHardwareInformationGetMsg rfMsg = new RFHardwareInformationGetMsg();
            if (rfMsg.Communicate())
            {
                //Set the RF Version Hardware info
                _rfHardware.BuildDate = rfMsg.RFVersionBuildDate;
                _rfHardware.SerialNumber = rfMsg.RFSerialNumber;
                _rfHardware.Expansion1 = rfMsg.RFExpansionStr1;
                _rfHardware.Expansion2 = rfMsg.RFExpansionStr2;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Gets Sensor's Configuration
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetConfig()
        {
            bool success = true;
            if (!_versionInfoRetrieved)
            {
                // Version info is read first when missing, since Supports and the DSP version
                // passed to later messages depend on it; a version failure skips everything else.
                success = GetVersionInfo();
            }

            if (success)
            {
                // One-message path, used when the firmware supports it and the object is not
                // backed by a virtual file. Lanes, settings and, except on v200Release firmware,
                // channels and zones come from a single parsed reply.
                if (Supports.OneConfigMsg && this.VirtualFile == null)
                {
                    SensorConfigGetMsg configMsg = new SensorConfigGetMsg(DspVersion);
                    configMsg.ChangeCommID = _sensorID;
                    if (configMsg.Communicate())
                    {
                        // A reply that arrives but does not parse counts as a failure, and no list
                        // is changed.
                        if (configMsg.ParseMessage())
                        {
                            _lanes = configMsg.Lanes;
                            // On v200Release firmware, channels and zones are read with their
                            // individual requests instead of from the combined reply.
                            if (DspVersion == SensorSupport.v200Release)
                            {
                                success = this.GetChannels();
                                success = this.GetZones();
                            }
                            else
                            {
                                _channels = configMsg.Channels;
                                _zones = configMsg.Zones;
                            }
                            // The settings object is replaced, not merged, so values not carried
                            // by the reply are lost.
                            _sensorSettings = configMsg.Settings;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    // Per-part path in the order channels, zones, lanes, settings; each step runs
                    // only if all earlier ones succeeded.
                    success = GetChannels();
                    if (success)
                    {
                        success = GetZones();
                    }
                    if (success)
                    {
                        success = GetLanes();
                    }
                    if (success)
                    {
                        success = GetSensorSettings();
                    }
                }
            }

            // The configuration flag is set only on full success, so a failed GetConfig leaves
            // SaveConfigToFile trying again.
            if (success)
            {
                _configurationRetrieved = true;
            }

            return success;
        }

        /// <summary>
        /// Get version information from sensor
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetVersionInfo()
        {
            // Reads firmware, DSP, algorithm, FPGA and FPAA versions in one request. Supports is
            // updated from the new DSP date before the FPAA question, because Supports.NewFpaa is
            // evaluated against that version.
            bool success = true;

            VersionInformationGetMsg version = new VersionInformationGetMsg();
            version.ChangeCommID = _sensorID;
            if (version.Communicate())
            {
                // Firmware version is rebuilt from the reply's major, minor and build fields.
                _sensorVersion = new SensorVersion(version.Major, version.Minor, version.Build);
                _dspVersion = version.DSPVersionCodeRev;
                _algorithmVersion = version.AlgorithmVersionRev;
                _fpgaVersion = version.FPGAVer;
                _fpaaVersion = version.FPAAVer;
                // Must run before the NewFpaa check below, so that check uses this sensor's
                // version.
                _sensorSupport.VersionInfo = _dspVersion;

                //Get if FPAA is new or old version
                if (_sensorSupport.NewFpaa)
                {
                    IsNewFpaaMsg newFpaa = new IsNewFpaaMsg();
                    newFpaa.ChangeCommID = _sensorID;
                    if (newFpaa.Communicate())
                    {
                        _isNewFpaa = newFpaa.NewFpaa;
                    }
                    else
                    {
                        // A failed FPAA query returns false with the versions already stored but
                        // _versionInfoRetrieved still false, so GetConfig asks again next time.
                        return false;
                    }
                }

                _versionInfoRetrieved = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Gets the settings from the saved sensor
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetSensorSettings()
        {
            // Each query here is independent. A failure marks success false, but the remaining
            // queries still run, so Settings may end up partly updated. Feature-dependent values
            // are queried only when Supports reports the feature.
            bool success = true;

            /*
             * ORIENTATION
             */
            UIOrientationGetMsg getOrientation = new UIOrientationGetMsg();
            getOrientation.ChangeCommID = ID;
            if (getOrientation.Communicate())
            {
                Settings.Orientation = getOrientation.Orientation;
            }
            else
            {
                success = false;
            }

            /*
             * USER STRINGS
             */
            UserStringsGetMsg userStrings = new UserStringsGetMsg();
            userStrings.ChangeCommID = _sensorID;
            // Adds 200 to this message's timeout. A reply without payload counts as a failure
            // here, as it does for the radar channel below.
            userStrings.AddedTimeout = 200;

            if (userStrings.Communicate() && userStrings.ResponsePacket.Payload != null)
            {
                Settings.Approach = userStrings.ApproachName;
                Settings.Description = userStrings.Description;
                Settings.Location = userStrings.Location;
            }
            else
            {
                success = false;
            }

            /*
             * RADAR CHANNEL
             */
            RadarChannelGetMsg radarGet = new RadarChannelGetMsg();
            radarGet.ChangeCommID = _sensorID;
            if (radarGet.Communicate() && radarGet.ResponsePacket.Payload != null)
            {
                Settings.RFChannel = radarGet.Channel;
            }
            else
            {
                success = false;
            }

            /*
             * REPLAY HW INSTALLED
             */
            ReplayHWInstalledGetMsg replayInstalled = new ReplayHWInstalledGetMsg();
            replayInstalled.ChangeCommID = _sensorID;
            if (replayInstalled.Communicate())
            {
                Settings.ReplayInstalled = replayInstalled.Installed;
            }
            else
            {
                success = false;
            }

            /*
             * DATA SOURCE
             */
            DataSourceGetMsg dataSourceGet = new DataSourceGetMsg();
            dataSourceGet.ChangeCommID = _sensorID;
            if (dataSourceGet.Communicate())
            {
                Settings.Source = dataSourceGet.Source;
            }
            else
            {
                success = false;
            }

            /*
             * RESPONSE DELAY
             */
            ResponseDelayGetMsg responseDelay = new ResponseDelayGetMsg();
            responseDelay.ChangeCommID = _sensorID;
            if (responseDelay.Communicate())
            {
                // Both port delays come from one reply, port 0 and port 1 in that order.
                Settings.Port[0].ResponseDelay = responseDelay.Port0_Delay;
                Settings.Port[1].ResponseDelay = responseDelay.Port1_Delay;
            }
            else
            {
                success = false;
            }

            /*
             * MEASUREMENT UNITS
             */
            MeasurementUnitsGetMsg getMsg = new MeasurementUnitsGetMsg();
            getMsg.ChangeCommID = _sensorID;
            if (getMsg.Communicate())
            {
                Settings.Units = getMsg.Units;
            }
            else
            {
                success = false;
            }

            if (Supports.WashoutTime)
            {
                // Washout is queried only with Supports.WashoutTime and uses a message built for
                // the current DSP version.
                WashoutTimeGetMsg washoutGet = new WashoutTimeGetMsg(DspVersion);
                washoutGet.ChangeCommID = _sensorID;
                if (washoutGet.Communicate())
                {
                    Settings.WashoutTime = washoutGet.WashoutTime;
                }
                else
                {
                    success = false;
                }
            }

            /*
             * Sensor Height
             */
            SensorHeightGetMsg sheight = new SensorHeightGetMsg(DspVersion);
            sheight.ChangeCommID = _sensorID;
            // Height is read on every firmware and uses the DSP-version-specific message.
            if (sheight.Communicate())
            {
                Settings.Height = sheight.SensorHeight;
            }
            else
            {
                success = false;
            }

            /*
             * Snow Algorithms
             */
            if (Supports.SnowAlgorithms)
            {
                SnowAlgorithmGetMsg snowAlgGet = new SnowAlgorithmGetMsg();
                snowAlgGet.ChangeCommID = _sensorID;
                if (snowAlgGet.Communicate())
                {
                    Settings.SnowAlgorithms = snowAlgGet.SnowAlgorithm;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.BlindSensor)
            {
                BlindSensorGetMsg blindGet = new BlindSensorGetMsg();
                blindGet.ChangeCommID = _sensorID;
                if (blindGet.Communicate())
                {
                    Settings.BlindSensor = blindGet.BlindSensor;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.PossiblyBlindCheck)
            {
                // The possibly-blind check reuses the blind-sensor message type with
                // PossiblyBlindMsg set to 1, and its BlindSensor value is stored as
                // PossiblyBlindCheck.
                BlindSensorGetMsg blindGet = new BlindSensorGetMsg();
                blindGet.ChangeCommID = _sensorID;
                blindGet.PossiblyBlindMsg = 1;
                if (blindGet.Communicate())
                {
                    Settings.PossiblyBlindCheck = blindGet.BlindSensor;
                }
                else
                {
                    success = false;
                }
            }

            /*
             * DATA PORT
             */
            DataPortGetMsg dataGet = new DataPortGetMsg();
            dataGet.ChangeCommID = _sensorID;
            // The data port setting is stored as Settings.DataPush.
            if (dataGet.Communicate())
            {
                Settings.DataPush = dataGet.DataPort;
            }
            else
            {
                success = false;
            }

            /*
             * UART ID
             */
            UARTIDGetMsg uartGet = new UARTIDGetMsg();
            uartGet.ChangeCommID = _sensorID;
            // Records which UART the sensor reports as current.
            if (uartGet.Communicate())
            {
                Settings.CurrentPort = uartGet.CurrentIDValue;
            }
            else
            {
                success = false;
            }

            /*
             * SYSTEM PULSE WIDTH
             */
            SystemPulseWidthGetMsg pulseWidthMsg = new SystemPulseWidthGetMsg();
            // One message object serves two reads: first the minimum channel width subtype, then,
            // with PulseType switched, the pulsed-channel width.
            pulseWidthMsg.ChangeCommID = ID;
            pulseWidthMsg.PulseType = SSXMsg.SystemPulseWidthSubIds.MIN_PULSE_WIDTH;
            if (pulseWidthMsg.Communicate())
            {
                Settings.MinChannelWidth = pulseWidthMsg.PulseWidth;
            }
            else
            {
                success = false;
            }
            // Same object, new subtype; the second send overwrites PulseWidth on the message, so
            // the first value must be stored before this point.
            pulseWidthMsg.PulseType = SSXMsg.SystemPulseWidthSubIds.PULSED_CHANNEL_PULSE_WIDTH;
            if (pulseWidthMsg.Communicate())
            {
                Settings.MinPulseWidth = pulseWidthMsg.PulseWidth;
            }
            else
            {
                success = false;
            }

            // Queue forming, noise suppression and presence update time are each queried only when
            // Supports reports the feature.
            if (Supports.QueueForming)
            {
                QueueFormingGetMsg qGet = new QueueFormingGetMsg();
                qGet.ChangeCommID = ID;
                if (qGet.Communicate())
                {
                    Settings.QueueForming = qGet.QueueForming;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.Oscillation)
            {
                AdaptiveFilterGetMsg adaptive = new AdaptiveFilterGetMsg();
                adaptive.ChangeCommID = ID;
                if (adaptive.Communicate())
                {
                    Settings.AdaptiveFilter = adaptive.AdaptiveFilter;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.PresenceUpdateTime)
            {
                PresenceUpdateTimeGetMsg presence = new PresenceUpdateTimeGetMsg();
                presence.ChangeCommID = ID;
                if (presence.Communicate())
                {
                    Settings.PresenceUpdateTime = presence.PresenceUpdateTime;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.ChannelInactive)
            {
                // With channel-inactive support, four values are read across three messages: hold
                // time, new-track stop bar, and the channel-inactive message twice.
                TrackHoldTimeGetMsg holdTime = new TrackHoldTimeGetMsg();
                holdTime.ChangeCommID = ID;
                if (holdTime.Communicate())
                {
                    Settings.TrackHoldTime = holdTime.TrackHoldTime;
                }
                else
                {
                    success = false;
                }

                NewTrackStopBarGetMsg stopbar = new NewTrackStopBarGetMsg();
                stopbar.ChangeCommID = ID;
                if (stopbar.Communicate())
                {
                    Settings.NewTrackStopBar = stopbar.NewTrackStopBar;
                }
                else
                {
                    success = false;
                }

                ChannelInactiveGetMsg channel = new ChannelInactiveGetMsg();
                channel.ChangeCommID = ID;
                if (channel.Communicate())
                {
                    Settings.ChannelInactiveFailsafe = channel.ChannelInactive;
                }
                else
                {
                    success = false;
                }
                // The second send of the same channel-inactive message uses request sub-ID 1, and
                // its Settings reply carries the inactive time and minimum detection time instead
                // of the failsafe flag.
                channel.RequestPacket.Payload.MsgSubID = 1;
                if (channel.Communicate())
                {
                    ChannelInactiveSettings settings = channel.Settings;
                    Settings.ChannelInactiveTime = settings.InactiveTime;
                    Settings.MinDetectionInactiveTime = settings.MinDetectionTime;
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Get tuning thresholds from sensor
        /// </summary>
        /// <returns>True if Successful, false otherwise</returns>
        public bool GetThresholds()
        {
            bool success = true;
            // Works out whether the whole grid is uniform. allSame takes the first bin's value,
            // then drops to 0 once any bin differs, after which firstRound is false and it stays
            // 0. For example, all bins at 5 give GlobalThresholds 5, while a single 6 gives 0.
            int allSame = -1;
            bool firstRound = false;
            for (int i = 0; i < NumBeams; i++)
            {
                // Settings.Thresholds must already hold 16 rows of at least 80 values, because
                // bins are written into them in place.
                ThresholdTuningGetMsg thresholdGet = new ThresholdTuningGetMsg(i);
                thresholdGet.ChangeCommID = _sensorID;
                if (thresholdGet.Communicate())
                {
                    for (int j = 0; j < NumRangeBins; j++)
                    {
                        Settings.Thresholds[i][j] = thresholdGet.Bins[j];

                        if (allSame == -1)
                        {
                            allSame = Settings.Thresholds[i][j];
                            firstRound = true;
                        }
                        else if (firstRound && Settings.Thresholds[i][j] != allSame)
                        {
                            firstRound = false;
                            allSame = 0;
                        }
                    }
                }
                else
                {
                    // A failed beam marks the result false, but later beams are still read and
                    // stored.
                    success = false;
                }

                //When sensor in RADAR output, sending messages constantly seems to cause problems. Delay added
                Thread.Sleep(50);
            }
            if (success)
            {
                // Thresholds are flagged as received, and the global value is stored, only when
                // all 16 beams were read.
                Settings.ThresholdsReceived = true;
                Settings.GlobalThresholds = allSame;
            }

            return success;
        }

        /// <summary>
        /// Save Sensor configuration to a file
        /// </summary>
        /// <param name="fileName">File to save to</param>
        /// <param name="categories">Which categories to save the configuration under. 
        /// 0: Sensor Settings
        /// 1: Motion Thresholds
        /// 2: Lane Configuration
        /// 3: ZoneChannel Configuration</param>
        /// <returns>True if Successful, false otherwise</returns>
        public bool SaveConfigToFile(string fileName, bool[] categories)
        {
            // Normal save: FileVersion uses the regular config version, and no tracker log entry
            // is written.
            return SaveConfigToFile(fileName, categories, false);
        }

        public bool SaveConfigToFile(string fileName, bool[] categories, bool virtualSave)
        {
            // Reads what is missing from the sensor first: the configuration unless already
            // received, then the thresholds unless already received. If either read fails it
            // returns false before the writer is constructed. categories must have at least four
            // entries, indexed as in the overload above.
            if (!_configurationRetrieved)
            {
                //If we haven't gotten the configuration, get it
                if (!GetConfig())
                {
                    return false;
                }
            }

            if (!Settings.ThresholdsReceived)
            {
                //If we haven't gotten the thresholds, get them
                if (!GetThresholds())
                {
                    return false;
                }
            }

            LoadSaveLog writeLog = null;

            try
            {
                // The writer collects keys in memory-named tags and only writes them out in
                // SaveFile at the end or in the exception handler.
                writeLog = new LoadSaveLog(fileName, "write");

                if (virtualSave)
                {
                    // Virtual saves stamp the first entry of
                    // SSXDriver._compatibleConfigAndSimulatorFileVersions; normal saves stamp
                    // SSXDriver.SSMName followed by ConfigFileVersion.
                    writeLog.SetStringData("FileVersion", SSXDriver._compatibleConfigAndSimulatorFileVersions[0]);
                }
                else
                {
                    writeLog.SetStringData("FileVersion", SSXDriver.SSMName + SSXDriver.ConfigFileVersion);
                }

                writeLog.SetStringData("FirmwareVersion", _sensorVersion.ToString());

                if (categories[0])
                {
                    // Category 0 writes the system settings. Optional keys appear only when the
                    // sensor supports the feature, so files from different firmware carry
                    // different key sets.
                    writeLog.SetStringData("UI_Orientation", Settings.Orientation + "");
                    writeLog.SetStringData("ApproachName", Settings.Approach);
                    writeLog.SetStringData("Location", Settings.Location);
                    writeLog.SetStringData("Description", Settings.Description);
                    // The serial and ID are saved here, and a virtual load reads them back to give
                    // the simulated sensor its identity.
                    writeLog.SetStringData("SerNum", SerialNumber);
                    writeLog.SetStringData("SensorID", ID.ToString());

                    // Units are written as the words "Metric" or "Standard"; LoadSensorConfig
                    // treats anything other than "Metric" as Standard.
                    if (Settings.Units == MeasurementUnits.Metric)
                    {
                        writeLog.SetStringData("Units", "Metric");
                    }
                    else
                    {
                        writeLog.SetStringData("Units", "Standard");
                    }

                    writeLog.SetStringData("RFChannel", Settings.RFChannel + "");
                    writeLog.SetStringData("Port1.Delay", Settings.Port[0].ResponseDelay.ToString());
                    writeLog.SetStringData("Port2.Delay", Settings.Port[1].ResponseDelay.ToString());
                    // Data port and source are written as their enum's integer values, which
                    // LoadSensorConfig casts back.
                    writeLog.SetStringData("DataPort", (int) Settings.DataPush + "");
                    writeLog.SetStringData("SourceMode", (int) Settings.Source + "");
                    // Height and widths are written with one decimal place, so a height of 17.56
                    // is stored as "17.6".
                    writeLog.SetStringData("SensorHeight", Settings.Height.ToString("F1") ?? "");

                    writeLog.SetStringData("Channel.MinimumDuration", Settings.MinChannelWidth.ToString("F1"));
                    writeLog.SetStringData("Channel.PulsedChannelPulseWidth", Settings.MinPulseWidth.ToString("F1"));
                    if (Supports.WashoutTime)
                    {
                        writeLog.SetStringData("WashOutTime", Settings.WashoutTime.ToString());
                    }
                    if (Supports.SnowAlgorithms)
                    {
                        writeLog.SetStringData("SnowAlgorithm", Settings.SnowAlgorithms);
                    }
                    if (Supports.BlindSensor)
                    {
                        writeLog.SetStringData("BlindSensorCheck", Settings.BlindSensor);
                    }
                    if (Supports.PossiblyBlindCheck)
                    {
                        writeLog.SetStringData("PossiblyBlindCheck", Settings.PossiblyBlindCheck);
                    }
                    if (Supports.QueueForming)
                    {
                        writeLog.SetStringData("QueueForming", Settings.QueueForming);
                    }
                    // UseConstrainedTrackers is written only for rail sensors on firmware with
                    // unconstrained-track support.
                    if (Supports.UnconstrainedTracks && RailSensor)
                    {
                        writeLog.SetStringData("UseConstrainedTrackers", Settings.UseConstrainedTracks);
                    }
                    if (Supports.PresenceUpdateTime)
                    {
                        writeLog.SetStringData("PresenceUpdateTime", Settings.PresenceUpdateTime.ToString());
                    }
                    if (Supports.Oscillation)
                    {
                        writeLog.SetStringData("NoiseSuppression", Settings.AdaptiveFilter);
                    }
                    // The five channel-inactive keys go together, matching the group
                    // LoadSensorConfig reads under the same feature check.
                    if (Supports.ChannelInactive)
                    {
                        writeLog.SetStringData("TrackHoldTime", Settings.TrackHoldTime.ToString());
                        writeLog.SetStringData("NewTrackStopbar", Settings.NewTrackStopBar);
                        writeLog.SetStringData("ChannelInactiveFailsafe", Settings.ChannelInactiveFailsafe);
                        writeLog.SetStringData("ChannelInactiveTime", Settings.ChannelInactiveTime.ToString());
                        writeLog.SetStringData("ChannelInactiveMinTime", Settings.MinDetectionInactiveTime.ToString());
                    }
                }

                if (categories[1])
                {
                    // Category 1 writes one key per beam, MotionThreshold0 upward, with the row's
                    // bins joined by colons; bins 3, 3 and 4 become "3:3:4".
                    for (int i = 0; i < Settings.Thresholds.GetLength(0); i++)
                    {
                        string bins = Settings.Thresholds[i][0] + "";
                        for (int j = 1; j < Settings.Thresholds[i].GetLength(0); j++)
                        {
                            bins += ":" + Settings.Thresholds[i][j];
                        }
                        writeLog.SetStringData("MotionThreshold" + i, bins);
                    }
                }

                if (categories[2])
                {
                    // Category 2 writes lane keys as LaneN.*, with nodes as LaneNNodeM.LocationX/Y
                    // and LaneNNodeMWidth (no dot before Width), the spelling LoadSensorConfig and
                    // ValidCategories read back.
                    for (int i = 0; i < Lanes.Count; i++)
                    {
                        writeLog.SetStringData("Lane" + i + ".ID", Lanes[i].ID + "");
                        writeLog.SetStringData("Lane" + i + ".State", (int) Lanes[i].State + "");
                        // NodeCount is written before the nodes so a reader knows how many node
                        // keys to expect.
                        Node[] nodes = Lanes[i].Nodes;
                        writeLog.SetStringData("Lane" + i + ".NodeCount", nodes.Length + "");
                        for (int j = 0; j < nodes.Length; j++)
                        {
                            writeLog.SetStringData("Lane" + i + "Node" + j + ".LocationX",
                                nodes[j].Location.X.ToString("F2"));
                            writeLog.SetStringData("Lane" + i + "Node" + j + ".LocationY",
                                nodes[j].Location.Y.ToString("F2"));
                            writeLog.SetStringData("Lane" + i + "Node" + j + "Width", nodes[j].Width + "");
                        }
                        // Stop bar state, position and distance follow the nodes; coordinates and
                        // distance use two decimals.
                        writeLog.SetStringData("Lane" + i + ".StopbarState", (int) Lanes[i].StopbarStatus + "");
                        writeLog.SetStringData("Lane" + i + ".Stopbar.X", Lanes[i].StopbarLocation.X.ToString("F2"));
                        writeLog.SetStringData("Lane" + i + ".Stopbar.Y", Lanes[i].StopbarLocation.Y.ToString("F2"));
                        writeLog.SetStringData("Lane" + i + ".Stopbar.Distance",
                            Lanes[i].StopbarDistance.ToString("F2"));
                        // Phases are written only with phase-map support; a missing key loads as
                        // -1.
                        if (Supports.PhaseMap)
                        {
                            writeLog.SetStringData("Lane" + i + ".ProtectedPhase", Lanes[i].ProtectedPhase + "");
                            writeLog.SetStringData("Lane" + i + ".PermissivePhase", Lanes[i].PermissivePhase + "");
                        }
                    }
                }

                if (categories[3])
                {
                    // Category 3 writes channels first, then zones, each indexed by list position.
                    for (int i = 0; i < Channels.Count; i++)
                    {
                        writeLog.SetStringData("Channel" + i + ".State", (int) _channels[i].State + "");
                        writeLog.SetStringData("Channel" + i + ".Extend", _channels[i].Extend + "");
                        writeLog.SetStringData("Channel" + i + ".Delay", _channels[i].Delay + "");
                        writeLog.SetStringData("Channel" + i + ".Phase", _channels[i].Phase + "");
                        writeLog.SetStringData("Channel" + i + ".DInput", _channels[i].DetectorInput + "");
                        writeLog.SetStringData("Channel" + i + ".Logic", _channels[i].Logic + "");
                        if (Supports.InvertedChannel)
                        {
                            writeLog.SetStringData("Channel" + i + ".Invert", _channels[i].Inverted);
                        }

                        // The zone mapping is written as ChannelN.ZoneM booleans, one per entry of
                        // MappedZones, so the key count follows that array's length.
                        bool[] zones = _channels[i].MappedZones;

                        // Speed limits are written only when the firmware supports speed filters.
                        if (Supports.ChannelSpeedFilters)
                        {
                            writeLog.SetStringData("Channel" + i + ".MinSpeed", _channels[i].MinSpeed + "");
                            writeLog.SetStringData("Channel" + i + ".MaxSpeed", _channels[i].MaxSpeed + "");
                        }

                        for (int j = 0; j < zones.Length; j++)
                        {
                            writeLog.SetStringData("Channel" + i + ".Zone" + j, zones[j]);
                        }
                    }

                    for (int i = 0; i < _zones.Count; i++)
                    {
                        writeLog.SetStringData("Zone" + i + ".State", (int) _zones[i].State + "");
                        FPoint[] points = _zones[i].Polygon;
                        // Zone delay and extend are written only with Supports.ZoneDelayExtend.
                        if (Supports.ZoneDelayExtend)
                        {
                            writeLog.SetStringData("Zone" + i + ".Delay", _zones[i].Delay + "");
                            writeLog.SetStringData("Zone" + i + ".Extend", _zones[i].Extend + "");
                        }

                        // Every polygon point is written, however many the zone holds; the loader
                        // reads back four.
                        for (int j = 0; j < points.Length; j++)
                        {
                            writeLog.SetStringData("Zone" + i + ".Point" + j + ".X", points[j].X + "");
                            writeLog.SetStringData("Zone" + i + ".Point" + j + ".Y", points[j].Y + "");
                        }

                        // A measurement-point coordinate of 1023 is written as -1. The change is
                        // made on the zone in _zones itself, so it remains after the save; -1 is
                        // also the loader's default for a missing point.
                        if (_zones[i].MeasurementPoint1.X == 1023)
                        {
                            _zones[i].MeasurementPoint1.X = -1;
                        }
                        if (_zones[i].MeasurementPoint1.Y == 1023)
                        {
                            _zones[i].MeasurementPoint1.Y = -1;
                        }
                        if (_zones[i].MeasurementPoint2.X == 1023)
                        {
                            _zones[i].MeasurementPoint2.X = -1;
                        }
                        if (_zones[i].MeasurementPoint2.Y == 1023)
                        {
                            _zones[i].MeasurementPoint2.Y = -1;
                        }

                        writeLog.SetStringData("Zone" + i + ".MeasurementPoint1.X", _zones[i].MeasurementPoint1.X + "");
                        writeLog.SetStringData("Zone" + i + ".MeasurementPoint1.Y", _zones[i].MeasurementPoint1.Y + "");
                        writeLog.SetStringData("Zone" + i + ".MeasurementPoint2.X", _zones[i].MeasurementPoint2.X + "");
                        writeLog.SetStringData("Zone" + i + ".MeasurementPoint2.Y", _zones[i].MeasurementPoint2.Y + "");
                    }
                }

                // Only virtual saves record the tracker log path.
                if (virtualSave)
                {
                    writeLog.SetStringData("Simulator.TrackerLogFile", _trackerLogFile);
                }

                bool saved = writeLog.SaveFile();
                return saved;
            }
            catch (Exception exc)
            {
                // On any exception the message is printed and, if the writer exists, whatever was
                // collected is saved. False is returned even if that save works, and an exception
                // from the second save is swallowed.
                Console.Out.WriteLine(exc.Message);
                if (writeLog != null)
                {
                    try
                    {
                        writeLog.SaveFile();
                    }
                    catch
                    {
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Save Sensor configuration to a file (With all settings)
        /// </summary>
        /// <param name="fileName">File to save to</param>
        /// <returns>True if Successful, false otherwise</returns>
        public bool SaveConfigToFile(string fileName)
        {
			// Full save of all four categories through the virtual path, which writes the
			// simulator file version and tracker log.
			bool[] categories = new bool[] { true, true, true, true };
			// An empty name returns false before the sensor is contacted.
			if (fileName == "")
			{
				return false;
			}
            return SaveConfigToFile(fileName, categories, true);
        }

        /// <summary>
        /// Restores a sensor configuration. The update of the sensor is only reflected in the currently loaded sensor
        /// </summary>
        /// <param name="sensorRestore">Sensor to import settings from</param>
        /// <returns>True if Successful, false otherwise</returns>
        public bool RestoreSensor(SensorInfo sensorRestore)
        {
            // Pushes another SensorInfo's settings, thresholds, lanes, zones and channels into
            // this sensor. Each setting is copied into this object's Settings only when its send
            // succeeds. A failure clears success, but later steps still run, and flash is written
            // only if every step succeeded.
            bool success = true;

            UIOrientationSetMsg uiOrient = new UIOrientationSetMsg();
            uiOrient.ChangeCommID = ID;
            uiOrient.Orientation = sensorRestore.Settings.Orientation;
            if (uiOrient.Communicate())
            {
                Settings.Orientation = sensorRestore.Settings.Orientation;
            }
            else
            {
                success = false;
            }

            UserStringsSetMsg userStrings = new UserStringsSetMsg();
            userStrings.ChangeCommID = ID;
            userStrings.ApproachName = sensorRestore.Settings.Approach;
            userStrings.Location = sensorRestore.Settings.Location;
            userStrings.Description = sensorRestore.Settings.Description;
            if (userStrings.Communicate())
            {
                Settings.Approach = sensorRestore.Settings.Approach;
                Settings.Location = sensorRestore.Settings.Location;
                Settings.Description = sensorRestore.Settings.Description;
            }
            else
            {
                success = false;
            }

            // The radar channel is sent with the default timeout here, unlike LoadSensorConfig,
            // which adds 3300.
            RadarChannelSetMsg radarChannel = new RadarChannelSetMsg();
            radarChannel.ChangeCommID = ID;
            radarChannel.Channel = sensorRestore.Settings.RFChannel;
            if (radarChannel.Communicate())
            {
                Settings.RFChannel = sensorRestore.Settings.RFChannel;
            }
            else
            {
                success = false;
            }

            // Response delays are sent only when both ports are below maxResponseDelay (1000).
            // Otherwise the step is skipped and is not counted as a failure.
            if (sensorRestore.Settings.Port[0].ResponseDelay < maxResponseDelay
                && sensorRestore.Settings.Port[1].ResponseDelay < maxResponseDelay)
            {
                ResponseDelaySetMsg responseDelay = new ResponseDelaySetMsg();
                responseDelay.ChangeCommID = ID;
                responseDelay.Port0_Delay = sensorRestore.Settings.Port[0].ResponseDelay;
                responseDelay.Port1_Delay = sensorRestore.Settings.Port[1].ResponseDelay;
                if (responseDelay.Communicate())
                {
                    Settings.Port[0].ResponseDelay = sensorRestore.Settings.Port[0].ResponseDelay;
                    Settings.Port[1].ResponseDelay = sensorRestore.Settings.Port[1].ResponseDelay;
                }
                else
                {
                    success = false;
                }
            }

            DataPortSetMsg dataPort = new DataPortSetMsg();
            dataPort.ChangeCommID = ID;
            dataPort.DataPort = sensorRestore.Settings.DataPush;
            if (dataPort.Communicate())
            {
                Settings.DataPush = sensorRestore.Settings.DataPush;
            }
            else
            {
                success = false;
            }

            DataSourceSetMsg dataSource = new DataSourceSetMsg();
            dataSource.ChangeCommID = ID;
            dataSource.Source = sensorRestore.Settings.Source;
            if (dataSource.Communicate())
            {
                Settings.Source = sensorRestore.Settings.Source;
            }
            else
            {
                success = false;
            }

            SensorHeightSetMsg sensorHeight = new SensorHeightSetMsg(DspVersion);
            sensorHeight.ChangeCommID = ID;
            sensorHeight.SensorHeight = sensorRestore.Settings.Height;
            if (sensorHeight.Communicate())
            {
                Settings.Height = sensorRestore.Settings.Height;
            }
            else
            {
                success = false;
            }

            // One pulse-width message is reused: first the minimum channel width, then the
            // pulsed-channel width with PulseType switched.
            SystemPulseWidthSetMsg pulseWidthMsg = new SystemPulseWidthSetMsg();
            pulseWidthMsg.ChangeCommID = ID;
            pulseWidthMsg.PulseWidth = sensorRestore.Settings.MinChannelWidth;
            pulseWidthMsg.PulseType = SSXMsg.SystemPulseWidthSubIds.MIN_PULSE_WIDTH;
            if (pulseWidthMsg.Communicate())
            {
                Settings.MinChannelWidth = sensorRestore.Settings.MinChannelWidth;
            }
            else
            {
                success = false;
            }

            pulseWidthMsg.PulseWidth = sensorRestore.Settings.MinPulseWidth;
            pulseWidthMsg.PulseType = SSXMsg.SystemPulseWidthSubIds.PULSED_CHANNEL_PULSE_WIDTH;
            if (pulseWidthMsg.Communicate())
            {
                Settings.MinPulseWidth = sensorRestore.Settings.MinPulseWidth;
            }
            else
            {
                success = false;
            }

            MeasurementUnitsSetMsg setMsg = new MeasurementUnitsSetMsg();
            setMsg.ChangeCommID = ID;
            setMsg.Units = sensorRestore.Settings.Units;
            if (setMsg.Communicate())
            {
                Settings.Units = sensorRestore.Settings.Units;
            }
            else
            {
                success = false;
            }

            WashoutTimeSetMsg washoutSet = new WashoutTimeSetMsg(DspVersion);
            washoutSet.ChangeCommID = ID;

            // Without long-washout support, a washout above 60 is capped at 60, so 90 becomes 60.
            // The cached value is taken from the message, so it reflects the cap.
            if (!Supports.LongWashout && sensorRestore.Settings.WashoutTime > maxWashoutTime)
            {
                washoutSet.WashoutTime = maxWashoutTime;
            }
            else
            {
                washoutSet.WashoutTime = sensorRestore.Settings.WashoutTime;
            }

            if (washoutSet.Communicate())
            {
                Settings.WashoutTime = washoutSet.WashoutTime;
            }
            else
            {
                success = false;
            }

            if (Supports.SnowAlgorithms)
            {
                SnowAlgorithmSetMsg snowAlgSet = new SnowAlgorithmSetMsg();
                snowAlgSet.ChangeCommID = ID;
                snowAlgSet.SnowAlgorithm = sensorRestore.Settings.SnowAlgorithms;
                if (snowAlgSet.Communicate())
                {
                    Settings.SnowAlgorithms = sensorRestore.Settings.SnowAlgorithms;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.BlindSensor)
            {
                BlindSensorSetMsg blindSet = new BlindSensorSetMsg();
                blindSet.ChangeCommID = ID;
                blindSet.BlindSensor = sensorRestore.Settings.BlindSensor;
                if (blindSet.Communicate())
                {
                    Settings.BlindSensor = sensorRestore.Settings.BlindSensor;
                }
                else
                {
                    success = false;
                }
            }

            // The possibly-blind flag travels in a blind-sensor message marked with
            // PossiblyBlindMsg 1.
            if (Supports.PossiblyBlindCheck)
            {
                BlindSensorSetMsg blindSet = new BlindSensorSetMsg();
                blindSet.PossiblyBlindMsg = 1;
                blindSet.ChangeCommID = ID;
                blindSet.BlindSensor = sensorRestore.Settings.PossiblyBlindCheck;
                if (blindSet.Communicate())
                {
                    Settings.PossiblyBlindCheck = sensorRestore.Settings.PossiblyBlindCheck;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.QueueForming)
            {
                QueueFormingSetMsg qSet = new QueueFormingSetMsg();
                qSet.ChangeCommID = ID;
                qSet.QueueForming = sensorRestore.Settings.QueueForming;
                if (qSet.Communicate())
                {
                    Settings.QueueForming = sensorRestore.Settings.QueueForming;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.PresenceUpdateTime)
            {
                PresenceUpdateTimeSetMsg presence = new PresenceUpdateTimeSetMsg();
                presence.ChangeCommID = ID;
                presence.PresenceUpdateTime = sensorRestore.Settings.PresenceUpdateTime;
                if (presence.Communicate())
                {
                    Settings.PresenceUpdateTime = sensorRestore.Settings.PresenceUpdateTime;
                }
                else
                {
                    success = false;
                }
            }

            if (Supports.Oscillation)
            {
                AdaptiveFilterSetMsg adaptive = new AdaptiveFilterSetMsg();
                adaptive.ChangeCommID = ID;
                adaptive.AdaptiveFilter = sensorRestore.Settings.AdaptiveFilter;
                if (adaptive.Communicate())
                {
                    Settings.AdaptiveFilter = sensorRestore.Settings.AdaptiveFilter;
                }
                else
                {
                    success = false;
                }
            }

            // Hold time, new-track stop bar and the two channel-inactive sends are grouped under
            // the same feature check as in GetSensorSettings.
            if (Supports.ChannelInactive)
            {
                TrackHoldTimeSetMsg holdTime = new TrackHoldTimeSetMsg();
                holdTime.ChangeCommID = ID;
                holdTime.TrackHoldTime = sensorRestore.Settings.TrackHoldTime;
                if (holdTime.Communicate())
                {
                    Settings.TrackHoldTime = sensorRestore.Settings.TrackHoldTime;
                }
                else
                {
                    success = false;
                }

                NewTrackStopBarSetMsg stopbar = new NewTrackStopBarSetMsg();
                stopbar.ChangeCommID = ID;
                stopbar.NewTrackStopBar = sensorRestore.Settings.NewTrackStopBar;
                if (stopbar.Communicate())
                {
                    Settings.NewTrackStopBar = sensorRestore.Settings.NewTrackStopBar;
                }
                else
                {
                    success = false;
                }

                ChannelInactiveSetMsg channel = new ChannelInactiveSetMsg();
                channel.ChangeCommID = ID;
                channel.ChannelInactive = sensorRestore.Settings.ChannelInactiveFailsafe;
                if (channel.Communicate())
                {
                    Settings.ChannelInactiveFailsafe = sensorRestore.Settings.ChannelInactiveFailsafe;
                }
                ChannelInactiveSettings settings = new ChannelInactiveSettings();
                settings.InactiveTime = sensorRestore.Settings.ChannelInactiveTime;
                settings.MinDetectionTime = sensorRestore.Settings.MinDetectionInactiveTime;
                channel.Settings = settings;
                // The second send of the same message, with sub-ID 1, carries the inactive time
                // and minimum detection time from the new settings object.
                channel.RequestPacket.Payload.MsgSubID = 1;
                if (channel.Communicate())
                {
                    Settings.ChannelInactiveTime = sensorRestore.Settings.ChannelInactiveTime;
                    Settings.MinDetectionInactiveTime = sensorRestore.Settings.MinDetectionInactiveTime;
                }
            }

            //Set Thresholds
            for (int i = 0; i < NumBeams; i++)
            {
                // Writes the 16 threshold rows one beam at a time. On success the local row
                // becomes the source object's array reference, not a copy.
                ThresholdTuningSetMsg thresholdSet = new ThresholdTuningSetMsg(i);
                thresholdSet.ChangeCommID = ID;
                thresholdSet.Bins = sensorRestore.Settings.Thresholds[i];
                if (thresholdSet.Communicate())
                {
                    Settings.Thresholds[i] = sensorRestore.Settings.Thresholds[i];
                }
                else
                {
                    success = false;
                }
            }

            // Lanes, zones and channels go through SetLanes, SetZones and SetChannels, which
            // update this object's lists slot by slot. A failure in one still lets the next run.
            if (!SetLanes(sensorRestore.Lanes))
            {
                success = false;
            }
            if (!SetZones(sensorRestore.Zones))
            {
                success = false;
            }
            if (!SetChannels(sensorRestore.Channels))
            {
                success = false;
            }

            // SaveToFlash runs only when every earlier step succeeded, and its result becomes the
            // return value.
            if (success)
            {
                success = SaveToFlash();
            }
            
            if (success)
            {
                ConfigurationReceived = true;
            }

            return success;
        }

        /// <summary>
        /// Loads sensor configuration from a file
        /// </summary>
        /// <param name="fileName">File to load from</param>
        /// <param name="_restoreCategories">Which categories to import the data from.
        /// index 0: System Settings
        /// index 1: Motion Thresholds
        /// index 2: Lanes
        /// index 3: Zones / Channels</param>
        /// <returns>True if Successful, false otherwise</returns>
        public bool LoadSensorConfig(string fileName, ref bool[] _restoreCategories, bool virtualLoad)
        {
            // Applies a config file to the sensor category by category: settings, thresholds,
            // lanes, then zones and channels. Each failed send returns false at once, leaving
            // earlier changes applied to the sensor and to this object. _restoreCategories is
            // passed by reference to the reader, so the caller sees any flag changes the reads
            // make.
            LoadSaveLog loadLog = new LoadSaveLog(fileName, "read");
            // Scratch flag for optional keys: reads that pass temp instead of a category flag
            // cannot change _restoreCategories.
            bool temp = true;

            // For a virtual sensor with virtualLoad set, the identity comes from the file and the
            // versions from the SSXDriver SSM values. Supports is rebuilt from that DSP version
            // before any feature check below. The non-short-circuit & evaluates both operands,
            // which gives the same result as && here.
            if (VirtualFile != null & virtualLoad)
            {
                Settings.CurrentPort = 0;
                // The SerialNumber setter runs here, so the stored serial must satisfy
                // RailSensor's length rule.
                SerialNumber = loadLog.GetStringData("SerNum", ref _restoreCategories[0]);
                try
                {
                    // A missing or non-numeric SensorID leaves ID unchanged, because the parse
                    // exception is swallowed.
                    ID = int.Parse(loadLog.GetStringData("SensorID", ref _restoreCategories[0]));
                }
                catch
                {
                }
                // This read passes _restoreCategories[3], so it can change that flag before the
                // zone/channel check below looks at it.
                _trackerLogFile = loadLog.GetStringData("Simulator.TrackerLogFile", ref _restoreCategories[3]);
                // A tracker path starting with "..\" is rebased: fileName is cut at its last
                // backslash, and the path minus its first two characters is appended. For example,
                // "D:\cfg\site.cfg" with "..\logs\t.log" gives "D:\cfg" plus "\logs\t.log", which
                // is "D:\cfg\logs\t.log".
                if (_trackerLogFile.IndexOf("..\\") == 0)
                {
                    string tempFileName = fileName;
                    int slash = tempFileName.LastIndexOf("\\");
                    // With no backslash, or one at position 0, fileName is kept whole before the
                    // append.
                    if (slash > 0 && slash < tempFileName.Length)
                    {
                        tempFileName = tempFileName.Remove(slash, tempFileName.Length - slash);
                    }
                    tempFileName += _trackerLogFile.Remove(0, 2);
                    _trackerLogFile = tempFileName;
                }
                _sensorVersion = SSXDriver.SSMSystemVersion;
                _dspVersion = SSXDriver.SSMDspCodeVersion;
                _fpgaVersion = SSXDriver.SSMFpgaCodeVersion;
                _fpaaVersion = SSXDriver.SSMFpaaCodeVersion;
                _sensorSupport.VersionInfo = _dspVersion;
            }

            // Category 0 sends each setting and updates Settings from the message after each
            // accepted send.
            if (_restoreCategories[0])
            {
                UIOrientationSetMsg uiOrient = new UIOrientationSetMsg();
                uiOrient.ChangeCommID = ID;

                try
                {
                    // A missing or unparsable orientation leaves Orientation as the new message
                    // object initialised it, and the message is still sent.
                    uiOrient.Orientation = int.Parse(loadLog.GetStringData("UI_Orientation", ref _restoreCategories[0]));
                }
                catch
                {
                }

                if (!uiOrient.Communicate())
                {
                    return false;
                }
                Settings.Orientation = uiOrient.Orientation;

                UserStringsSetMsg userStrings = new UserStringsSetMsg();
                userStrings.ChangeCommID = ID;
                userStrings.ApproachName = loadLog.GetStringData("ApproachName", ref _restoreCategories[0]);
                userStrings.Location = loadLog.GetStringData("Location", ref _restoreCategories[0]);
                userStrings.Description = loadLog.GetStringData("Description", ref _restoreCategories[0]);
                if (!userStrings.Communicate())
                {
                    return false;
                }
                Settings.Approach = userStrings.ApproachName;
                Settings.Location = userStrings.Location;
                Settings.Description = userStrings.Description;

                RadarChannelSetMsg radarChannel = new RadarChannelSetMsg();
                radarChannel.ChangeCommID = ID;
                radarChannel.Channel = loadLog.GetStringData("RFChannel", 0, ref _restoreCategories[0]);
                // The radar channel change gets 3300 added to its timeout; a missing RFChannel key
                // sends 0.
                radarChannel.AddedTimeout = 3300;
                if (!radarChannel.Communicate())
                {
                    return false;
                }
                Settings.RFChannel = radarChannel.Channel;

                ResponseDelaySetMsg responseDelay = new ResponseDelaySetMsg();
                responseDelay.ChangeCommID = ID;
                responseDelay.Port0_Delay = loadLog.GetStringData("Port1.Delay", minResponseDelay, ref _restoreCategories[0]);
                responseDelay.Port1_Delay = loadLog.GetStringData("Port2.Delay", minResponseDelay, ref _restoreCategories[0]);
                // Delays read below minResponseDelay are raised to it, so a stored 0 is sent as
                // 10.
                if (responseDelay.Port0_Delay < minResponseDelay)
                {
                    responseDelay.Port0_Delay = minResponseDelay;
                }
                if (responseDelay.Port1_Delay < minResponseDelay)
                {
                    responseDelay.Port1_Delay = minResponseDelay;
                }
                if (!responseDelay.Communicate())
                {
                    return false;
                }
                Settings.Port[0].ResponseDelay = responseDelay.Port0_Delay;
                Settings.Port[1].ResponseDelay = responseDelay.Port1_Delay;

                DataPortSetMsg dataPort = new DataPortSetMsg();
                dataPort.ChangeCommID = ID;
                // The stored integer is cast straight to PushCfg; a missing key gives 0.
                dataPort.DataPort = (PushCfg) loadLog.GetStringData("DataPort", 0, ref _restoreCategories[0]);
                if (!dataPort.Communicate())
                {
                    return false;
                }
                Settings.DataPush = dataPort.DataPort;

                //Setting Source
                DataSourceSetMsg dataSource = new DataSourceSetMsg();
                dataSource.ChangeCommID = ID;
                // The data-source change gets maxResponseDelay (1000) added to its timeout,
                // reusing that constant.
                dataSource.AddedTimeout = maxResponseDelay;
                dataSource.Source = (DataSource) loadLog.GetStringData("SourceMode", 0, ref _restoreCategories[0]);
                if (!dataSource.Communicate())
                {
                    return false;
                }
                Settings.Source = dataSource.Source;

                SensorHeightSetMsg sensorHeight = new SensorHeightSetMsg(DspVersion);
                sensorHeight.ChangeCommID = ID;
                sensorHeight.SensorHeight = loadLog.GetStringData("SensorHeight", (float)minSensorHeight, ref _restoreCategories[0]);
                // Heights below 10 are raised to 10, so 8.5 is sent as 10.
                if (sensorHeight.SensorHeight < minSensorHeight)
                {
                    sensorHeight.SensorHeight = minSensorHeight;
                }
                if (!sensorHeight.Communicate())
                {
                    return false;
                }
                Settings.Height = sensorHeight.SensorHeight;

                SystemPulseWidthSetMsg pulseWidthMsg = new SystemPulseWidthSetMsg();
                pulseWidthMsg.ChangeCommID = ID;
                // The minimum channel duration is parsed with double.Parse, which throws when the
                // stored text is not a number, and this method does not catch it.
                pulseWidthMsg.PulseWidth = double.Parse(loadLog.GetStringData("Channel.MinimumDuration", ref _restoreCategories[0]));
                if (pulseWidthMsg.PulseWidth < minPulseChannelWidth || pulseWidthMsg.PulseWidth > maxPulseChannelWidth)
                {
                    Settings.MinChannelWidth = defaultPulseChannelWidth;
                }
                else
                {
                    Settings.MinChannelWidth = pulseWidthMsg.PulseWidth;
                }
                if (!pulseWidthMsg.Communicate())
                {
                    return false;
                }

                // The pulsed-channel width is optional, read with the scratch flag and a 0.2
                // default. The message object from the minimum-width send is reused, with
                // PulseType switched to the pulsed subtype below.
                pulseWidthMsg.PulseWidth = loadLog.GetStringData("Channel.PulsedChannelPulseWidth", (float)defaultPulseChannelWidth, ref temp);
                if (pulseWidthMsg.PulseWidth < minPulseChannelWidth || pulseWidthMsg.PulseWidth > maxPulseChannelWidth)
                {
                    Settings.MinPulseWidth = defaultPulseChannelWidth;
                }
                else
                {
                    Settings.MinPulseWidth = pulseWidthMsg.PulseWidth;
                }
                pulseWidthMsg.PulseType = SSXMsg.SystemPulseWidthSubIds.PULSED_CHANNEL_PULSE_WIDTH;
                if (!pulseWidthMsg.Communicate())
                {
                    return false;
                }

                // Units are sent only when the firmware supports setting them.
                if (Supports.MeasurementUnits)
                {
                    MeasurementUnitsSetMsg setMsg = new MeasurementUnitsSetMsg();
                    setMsg.ChangeCommID = ID;
                    string units = loadLog.GetStringData("Units", ref _restoreCategories[0]);
                    setMsg.Units = MeasurementUnits.Standard;
                    // Any Units value other than "Metric", including a missing key, selects
                    // Standard.
                    if (units == "Metric")
                    {
                        setMsg.Units = MeasurementUnits.Metric;
                    }

                    if (!setMsg.Communicate())
                    {
                        return false;
                    }

                    Settings.Units = setMsg.Units;
                }

                if (Supports.WashoutTime)
                {
                    WashoutTimeSetMsg washoutSet = new WashoutTimeSetMsg(DspVersion);
                    washoutSet.ChangeCommID = ID;
                    washoutSet.WashoutTime = loadLog.GetStringData("WashOutTime", defaultWashoutTime, ref temp);
                    // Washout outside 4..60 is replaced by 15, so 90 and 2 both load as 15. Unlike
                    // RestoreSensor, there is no long-washout exception here.
                    if (washoutSet.WashoutTime > maxWashoutTime || washoutSet.WashoutTime < minWashoutTime)
                    {
                        washoutSet.WashoutTime = defaultWashoutTime;
                    }
                    if (!washoutSet.Communicate())
                    {
                        return false;
                    }
                    Settings.WashoutTime = washoutSet.WashoutTime;
                }

                if (Supports.SnowAlgorithms)
                {
                    SnowAlgorithmSetMsg snowAlg = new SnowAlgorithmSetMsg();
                    snowAlg.ChangeCommID = ID;
                        // Feature flags missing from older files load as false, except
                        // QueueForming, which defaults to true.
                        snowAlg.SnowAlgorithm = loadLog.GetBoolData("SnowAlgorithm", false, ref temp);
                    if (!snowAlg.Communicate())
                    {
                        return false;
                    }
                    Settings.SnowAlgorithms = snowAlg.SnowAlgorithm;
                }

                if (Supports.BlindSensor)
                {
                    BlindSensorSetMsg blindSensor = new BlindSensorSetMsg();
                    blindSensor.ChangeCommID = ID;
                    blindSensor.BlindSensor = loadLog.GetBoolData("BlindSensorCheck", false, ref temp);
                    if (!blindSensor.Communicate())
                    {
                        return false;
                    }
                    Settings.BlindSensor = blindSensor.BlindSensor;
                }

                if (Supports.PossiblyBlindCheck)
                {
                    BlindSensorSetMsg blindSensor = new BlindSensorSetMsg();
                    blindSensor.PossiblyBlindMsg = 1;
                    blindSensor.ChangeCommID = ID;
                    blindSensor.BlindSensor = loadLog.GetBoolData("PossiblyBlindCheck", false, ref temp);
                    if (!blindSensor.Communicate())
                    {
                        return false;
                    }
                    Settings.PossiblyBlindCheck = blindSensor.BlindSensor;
                }

                if (Supports.QueueForming)
                {
                    QueueFormingSetMsg qSet = new QueueFormingSetMsg();
                    qSet.ChangeCommID = ID;
                    qSet.QueueForming = loadLog.GetBoolData("QueueForming", true, ref temp);
                    if (!qSet.Communicate())
                    {
                        return false;
                    }
                    Settings.QueueForming = qSet.QueueForming;
                }

                if (Supports.PresenceUpdateTime)
                {
                    PresenceUpdateTimeSetMsg presence = new PresenceUpdateTimeSetMsg();
                    presence.ChangeCommID = ID;
                    // The fallback of 100 matches the value LoadDefaults sets.
                    presence.PresenceUpdateTime = loadLog.GetStringData("PresenceUpdateTime", 100, ref temp);
                    if (!presence.Communicate())
                    {
                        return false;
                    }
                    Settings.PresenceUpdateTime = presence.PresenceUpdateTime;
                }

                if (Supports.Oscillation)
                {
                    AdaptiveFilterSetMsg adaptive = new AdaptiveFilterSetMsg();
                    adaptive.ChangeCommID = ID;
                    adaptive.AdaptiveFilter = loadLog.GetBoolData("NoiseSuppression", false, ref temp);
                    if (!adaptive.Communicate())
                    {
                        return false;
                    }
                    Settings.AdaptiveFilter = adaptive.AdaptiveFilter;
                }

                if (Supports.ChannelInactive)
                {
                    TrackHoldTimeSetMsg holdTime = new TrackHoldTimeSetMsg();
                    holdTime.ChangeCommID = ID;
                    // The fallbacks here (357, 120 and 1) match the values LoadDefaults sets for
                    // these settings.
                    holdTime.TrackHoldTime = loadLog.GetStringData("TrackHoldTime", 357, ref temp);
                    if (!holdTime.Communicate())
                    {
                        return false;
                    }
                    Settings.TrackHoldTime = holdTime.TrackHoldTime;

                    NewTrackStopBarSetMsg stopbar = new NewTrackStopBarSetMsg();
                    stopbar.ChangeCommID = ID;
                    stopbar.NewTrackStopBar = loadLog.GetBoolData("NewTrackStopbar", false, ref temp);
                    if (!stopbar.Communicate())
                    {
                        return false;
                    }
                    Settings.NewTrackStopBar = stopbar.NewTrackStopBar;

                    ChannelInactiveSetMsg channel = new ChannelInactiveSetMsg();
                    channel.ChangeCommID = ID;
                    channel.ChannelInactive = loadLog.GetBoolData("ChannelInactiveFailsafe", false, ref temp);
                    if (!channel.Communicate())
                    {
                        return false;
                    }
                    Settings.ChannelInactiveFailsafe = channel.ChannelInactive;

                    // The second send of the same channel-inactive message uses request sub-ID 1
                    // and carries the inactive time and minimum detection time.
                    channel.RequestPacket.Payload.MsgSubID = 1;
                    ChannelInactiveSettings settings = new ChannelInactiveSettings();
                    settings.InactiveTime = loadLog.GetStringData("ChannelInactiveTime", 120, ref temp);
                    settings.MinDetectionTime = loadLog.GetStringData("ChannelInactiveMinTime", 1, ref temp);
                    channel.Settings = settings;
                    if (!channel.Communicate())
                    {
                        return false;
                    }
                    Settings.ChannelInactiveTime = settings.InactiveTime;
                    Settings.MinDetectionInactiveTime = settings.MinDetectionTime;
                }
            }

            if (_restoreCategories[1])
            {
                for (int i = 0; i < NumBeams; i++)
                {
                    // A row needs at least 50 colon-separated values. Up to 80 are used and any
                    // missing tail stays 0, so 60 values fill bins 0..59. int.Parse throws on a
                    // non-numeric value.
                    string bins = loadLog.GetStringData("MotionThreshold" + i, ref _restoreCategories[1]);
                    ThresholdTuningSetMsg threshold = new ThresholdTuningSetMsg(i);
                    threshold.ChangeCommID = ID;

                    if (bins != "")
                    {
                        string[] split = bins.Split(':');
                        if (split.Length >= 50)
                        {
                            int[] binVales = new int[NumRangeBins];

                            int binCount = Math.Min(split.Length, binVales.Length);
                            for (int j = 0; j < binCount; j++)
                            {
                                binVales[j] = int.Parse(split[j]);
                            }
                            threshold.Bins = binVales;
                            if (!threshold.Communicate())
                            {
                                return false;
                            }
                            Settings.Thresholds[i] = binVales;
                        }
                        else
                        {
                            // Rows with fewer than 50 values, and empty rows, zero the local row
                            // without sending anything to the sensor.
                            Settings.Thresholds[i] = new int[NumRangeBins];
                        }
                    }
                    else
                    {
                        Settings.Thresholds[i] = new int[NumRangeBins];
                    }
                }
                // ThresholdsReceived is set however many rows were actually sent.
                Settings.ThresholdsReceived = true;
            }

            if (_restoreCategories[2])
            {
                // Lanes are built into a new list and only replace the local lanes after every
                // send and the phase map succeeded.
                List<Lane> lanes = new List<Lane>();
                int[] protectedPhases = new int[MAX_LANES];
                int[] permissivePhases = new int[MAX_LANES];
                for (int i = 0; i < protectedPhases.Length; i++)
                {
                    protectedPhases[i] = -1;
                    permissivePhases[i] = -1;
                }
                for (int i = 0; i < MAX_LANES; i++)
                {
                    Lane l = new Lane();
                    // The file's lane ID is read only for its effect on the category flag, then
                    // replaced by the loop index, so lanes get IDs 0..9 in file order.
                    l.ID = loadLog.GetStringData("Lane" + i + ".ID", 0, ref _restoreCategories[2]);
                    l.ID = i;
                    l.State = (Lane.LaneState) loadLog.GetStringData("Lane" + i + ".State", 0, ref _restoreCategories[2]);
                    // When NodeCount is missing it defaults to 2, giving two nodes at 0,0 with
                    // width 0.
                    int nodeCount = loadLog.GetStringData("Lane" + i + ".NodeCount",
                        2, ref _restoreCategories[2]);
                    Node[] nodes = new Node[nodeCount];
                    for (int j = 0; j < nodeCount; j++)
                    {
                        nodes[j] = new Node();
                        float x = loadLog.GetStringData("Lane" + i + "Node" + j + ".LocationX", 0.0f,
                            ref _restoreCategories[2]);
                        float y = loadLog.GetStringData("Lane" + i + "Node" + j + ".LocationY", 0.0f,
                            ref _restoreCategories[2]);
                        nodes[j].Location = new FPoint(x, y);
                        nodes[j].Width = loadLog.GetStringData("Lane" + i + "Node" + j + "Width", 0.0f,
                            ref _restoreCategories[2]);
                    }
                    l.Nodes = nodes;
                    l.StopbarStatus =
                        (Lane.StopbarState)
                            loadLog.GetStringData("Lane" + i + ".StopbarState", 0, ref _restoreCategories[2]);
                    float stopX = loadLog.GetStringData("Lane" + i + ".Stopbar.X", 0.0f, ref _restoreCategories[2]);
                    float stopY = loadLog.GetStringData("Lane" + i + ".Stopbar.Y", 0.0f, ref _restoreCategories[2]);
                    l.StopbarLocation = new FPoint(stopX, stopY);
                    l.StopbarDistance = loadLog.GetStringData("Lane" + i + ".Stopbar.Distance", 0.0f, ref _restoreCategories[2]);

                    // Lane i is sent as saved path i, addressed through ChangeCommID.
                    SavedPathSetMsg lanesMsg = new SavedPathSetMsg(i);
                    lanesMsg.Lane = l;
                    lanesMsg.ChangeCommID = ID;
                    
                    // Before DSP version v110, lanes without nodes are not sent; from v110 on,
                    // each lane is sent. The non-short-circuit | evaluates both comparisons, with
                    // the same result as ||.
                    if ((this.DspVersion < SensorSupport.v110 && l.NodeCount != 0) | this.DspVersion >= SensorSupport.v110)
                    {
                        if (!lanesMsg.Communicate())
                        {
                            return false;
                        }
                    }

                    // Phases are read after the lane was sent, so they reach the sensor only
                    // through the single phase-map message below, with -1 when a lane's key is
                    // missing.
                    if (Supports.PhaseMap)
                    {
                        l.ProtectedPhase = loadLog.GetStringData("Lane" + i + ".ProtectedPhase", -1, ref temp);
                        l.PermissivePhase = loadLog.GetStringData("Lane" + i + ".PermissivePhase", -1, ref temp);
                        protectedPhases[i] = l.ProtectedPhase;
                        permissivePhases[i] = l.PermissivePhase;
                    }

                    lanes.Add(l);
                }

                if (Supports.PhaseMap)
                {
                    PhaseMapSetMsg phaseMsg = new PhaseMapSetMsg();
                    phaseMsg.ChangeCommID = ID;
                    phaseMsg.ProtectedPhases = protectedPhases;
                    phaseMsg.PermissivePhases = permissivePhases;
                    if (!phaseMsg.Communicate())
                    {
                        return false;
                    }
                }

                Lanes = lanes;
            }

            if (_restoreCategories[3])
            {
                // Channels are built into a new list that replaces Channels only after each of
                // them was accepted.
                List<Channel> tempChannels = new List<Channel>();
                for (int i = 0; i < MAX_CHANNELS; i++)
                {
                    // Without Channel16 only MAX_CHANNELS / 4 = 4 channels are loaded, so the
                    // local channel list ends with 4 entries.
                    if (!Supports.Channel16 && i >= MAX_CHANNELS / 4)
                    {
                        break;
                    }

                    Channel c = new Channel();
                    // Three file layouts are handled: an old boolean ChannelN.Enabled, the newer
                    // numeric ChannelN.State, and neither, which leaves the channel disabled.
                    if (loadLog.DoesTagExist("Channel" + i + ".Enabled"))
                    {
                        //Old file compatibility (V1.97 and lower)
                        if (loadLog.GetBoolData("Channel" + i + ".Enabled", ref temp))
                        {
                            c.State = Channel.ChannelState.ENABLED_NORMAL;
                        }
                        else
                        {
                            c.State = Channel.ChannelState.DISABLED_NORMAL;
                        }
                    }
                    else if (loadLog.DoesTagExist("Channel" + i + ".State"))
                    {
                        //New file format
                        c.State = (Channel.ChannelState) loadLog.GetStringData("Channel" + i + ".State", 0, ref temp);
                    }
                    else
                    {
                        c.State = Channel.ChannelState.DISABLED_NORMAL;
                    }
                    c.ID = i;
                    c.Extend = loadLog.GetStringData("Channel" + i + ".Extend", 0.0f, ref temp);
                    c.Delay = loadLog.GetStringData("Channel" + i + ".Delay", 0.0f, ref temp);
                    c.Phase = loadLog.GetStringData("Channel" + i + ".Phase", 0, ref temp);
                    c.DetectorInput = loadLog.GetStringData("Channel" + i + ".DInput", 0, ref temp);
                    c.Logic = loadLog.GetStringData("Channel" + i + ".Logic", 0, ref temp);
                    if (Supports.InvertedChannel)
                    {
                        c.Inverted = loadLog.GetBoolData("Channel" + i + ".Invert", false, ref temp);
                    }

                    bool[] save;
                    // With 16-zone support, the mapping length follows the existing channel i in
                    // _channels, which therefore needs at least i+1 entries. Otherwise 8 mappings
                    // (MAX_ZONES / 2) are read.
                    if (this.Supports.Zones16)
                    {
                        save = new bool[_channels[i].MappedZones.Length];
                    }
                    else
                    {
                        save = new bool[MAX_ZONES / 2];
                    }
                    Array.Clear(save, 0, save.Length);

                    for (int j = 0; j < save.Length; j++)
                    {
                        save[j] = loadLog.GetBoolData("Channel" + i + ".Zone" + j, ref temp);
                    }

                    c.MappedZones = save;
                    // The channel configuration is sent before its speed range is read. The range
                    // follows in a separate message when supported, with -1 for missing speed
                    // keys.
                    ChannelConfigSetMsg chanCfgMsg = new ChannelConfigSetMsg(i, this.DspVersion);
                    chanCfgMsg.ChangeCommID = ID;
                    chanCfgMsg.Channel = c;
                    if (!chanCfgMsg.Communicate())
                    {
                        return false;
                    }

                    if (Supports.ChannelSpeedFilters)
                    {
                        c.MinSpeed = loadLog.GetStringData("Channel" + i + ".MinSpeed", -1.0f, ref temp);
                        c.MaxSpeed = loadLog.GetStringData("Channel" + i + ".MaxSpeed", -1.0f, ref temp);
                        ChannelSpeedSetMsg speedMsg = new ChannelSpeedSetMsg(i);
                        speedMsg.ChangeCommID = ID;
                        speedMsg.MinSpeed = c.MinSpeed;
                        speedMsg.MaxSpeed = c.MaxSpeed;
                        if (!speedMsg.Communicate())
                        {
                            return false;
                        }
                    }

                    tempChannels.Add(c);
                }
                Channels = tempChannels;

                // Zones are built into a new list that replaces Zones only after every zone was
                // accepted.
                List<Zone> zones = new List<Zone>();
                for (int i = 0; i < MAX_ZONES; i++)
                {
                    // Without Zones16 only 8 zones are loaded, so Zones ends with 8 entries.
                    if (!Supports.Zones16 && i >= MAX_ZONES / 2)
                    {
                        break;
                    }

                    Zone z = new Zone();
                    // Same three-way layout handling as for channels; here a State key that cannot
                    // be read falls back to 1.
                    if (loadLog.DoesTagExist("Zone" + i + ".Enabled"))
                    {
                        //Old file compatibility (V1.97 and lower)
                        if (loadLog.GetBoolData("Zone" + i + ".Enabled", ref temp))
                        {
                            z.State = Zone.ZoneState.ENABLED;
                        }
                        else
                        {
                            z.State = Zone.ZoneState.DISABLED;
                        }
                    }
                    else if (loadLog.DoesTagExist("Zone" + i + ".State"))
                    {
                        //New file format
                        z.State = (Zone.ZoneState) loadLog.GetStringData("Zone" + i + ".State", 1, ref temp);
                    }
                    else
                    {
                        z.State = Zone.ZoneState.DISABLED;
                    }
                    z.ID = i;
                    // Delay and extend are read only with Supports.ZoneDelayExtend; otherwise the
                    // new Zone keeps its own values.
                    if (Supports.ZoneDelayExtend)
                    {
                        z.Delay = loadLog.GetStringData("Zone" + i + ".Delay", 0.0f, ref temp);
                        z.Extend = loadLog.GetStringData("Zone" + i + ".Extend", 0.0f, ref temp);
                    }
                    
                    // Disabled zones keep the new Zone's own polygon. Other zones read four corner
                    // points, each missing coordinate becoming 0.
                    if (z.State != Zone.ZoneState.DISABLED)
                    {
                        FPoint[] points = new FPoint[4];
                        for (int j = 0; j < points.Length; j++)
                        {
                            float x = loadLog.GetStringData("Zone" + i + ".Point" + j + ".X", 0.0f, ref _restoreCategories[3]);
                            float y = loadLog.GetStringData("Zone" + i + ".Point" + j + ".Y", 0.0f, ref _restoreCategories[3]);
                            points[j] = new FPoint(x, y);
                        }
                        z.Polygon = points;
                    }
                    
                    // Measurement points default to -1, the value SaveConfigToFile writes in place
                    // of 1023.
                    float measX = loadLog.GetStringData("Zone" + i + ".MeasurementPoint1.X", -1.0f, ref _restoreCategories[3]);
                    float measY = loadLog.GetStringData("Zone" + i + ".MeasurementPoint1.Y", -1.0f, ref _restoreCategories[3]);
                    z.MeasurementPoint1 = new FPoint(measX, measY);

                    measX = loadLog.GetStringData("Zone" + i + ".MeasurementPoint2.X", -1.0f, ref _restoreCategories[3]);
                    measY = loadLog.GetStringData("Zone" + i + ".MeasurementPoint2.Y", -1.0f, ref _restoreCategories[3]);
                    z.MeasurementPoint2 = new FPoint(measX, measY);

                    ZoneConfigSetMsg zoneCfgMsg = new ZoneConfigSetMsg(i, this.DspVersion);
                    zoneCfgMsg.Zone = z;
                    if (!zoneCfgMsg.Communicate())
                    {
                        return false;
                    }
                    zones.Add(z);
                }
                Zones = zones;
            }

            // All selected categories have been applied at this point, so the configuration counts
            // as received.
            _configurationRetrieved = true;

            // Non-virtual loads finish by committing the sensor's configuration to flash.
            if (!virtualLoad)
            {
                SaveToFlash();
            }
            return true;
        }

        /// <summary>
        /// Loads default sensor configuration to the sensor
        /// </summary>
        /// <returns>True if Successful, false otherwise</returns>
        public bool LoadDefaults()
        {
            // Asks the sensor to restore factory defaults, then sets local values without reading
            // them back. Settings take the constant defaults used elsewhere in this class,
            // thresholds become a zeroed 16 by 80 grid, and lanes, zones and channels are rebuilt
            // as blank entries as in the constructor.
            LoadFactoryDefaultsMsg defaults = new LoadFactoryDefaultsMsg();
            if (!defaults.Communicate())
            {
                return false;
            }

            // Flags are set so that SaveConfigToFile does not query the sensor again after a
            // reset.
            _configurationRetrieved = true;
            Settings.ThresholdsReceived = true;
            Settings.Location = "Unknown";
            Settings.Description = "Unknown";
            Settings.Approach = "Unknown";
            Settings.Orientation = 0;
            Settings.RFChannel = 0;
            Settings.Port[0].ResponseDelay = minResponseDelay;
            Settings.Port[1].ResponseDelay = minResponseDelay;
            Settings.DataPush = PushCfg.uart_1;
            Settings.Source = DataSource.antenna;
            // Height default depends on firmware: 20 when the DSP version is at least v120,
            // otherwise 15.
            if (DspVersion >= SensorSupport.v120)
            {
                Settings.Height = _defaultSensorHeightFt;
            }
            else
            {
                Settings.Height = _defaultPrev120Height;
            }
            Settings.MinChannelWidth = defaultPulseChannelWidth;
            Settings.MinPulseWidth = defaultPulseChannelWidth;
            Settings.Units = MeasurementUnits.Standard;
            Settings.WashoutTime = defaultWashoutTime;
            Settings.SnowAlgorithms = false;
            Settings.BlindSensor = false;
            Settings.PossiblyBlindCheck = false;
            Settings.QueueForming = true;
            Settings.PresenceUpdateTime = 100;
            Settings.AdaptiveFilter = false;
            Settings.TrackHoldTime = 357;
            Settings.NewTrackStopBar = false;
            Settings.ChannelInactiveFailsafe = false;
            Settings.ChannelInactiveTime = 120;
            Settings.MinDetectionInactiveTime = 1;
            Settings.DiagnosticPush = PushCfg.both_off;
            // A new grid replaces the old one, so earlier references to Settings.Thresholds rows
            // no longer reflect the settings.
            Settings.Thresholds = new int[NumBeams][];
            for (int i = 0; i < NumBeams; i++)
            {
                Settings.Thresholds[i] = new int[NumRangeBins];
            }

            _lanes = new List<Lane>();
            for (int i = 0; i < MAX_LANES; i++)
            {
                Lane newLane = new Lane();
                newLane.ID = i;
                _lanes.Add(newLane);
            }
            _zones = new List<Zone>();
            for (int i = 0; i < MAX_ZONES; i++)
            {
                Zone myZone = new Zone();
                myZone.ID = i;
                _zones.Add(myZone);
            }
            _channels = new List<Channel>();
            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                Channel myChannel = new Channel();
                myChannel.ID = i;
                _channels.Add(myChannel);
            }

            ConfigurationReceived = true;

            // Flash is written only when TelreRio.CommunicationType is ST300, and that result does
            // not affect the return value.
            if (TelreRio.CommunicationType == WxCommunication.CommType.ST300)
            {
                SaveToFlash();
            }
            
            return true;
        }

        /// <summary>
        /// Saves the sensor configuration to flash
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        private bool SaveToFlash()
        {
            // Sends the save-to-flash command with 3000 added to its timeout, because the system
            // erases flash before replying. The driver heartbeat is held off during the exchange
            // and turned back on after Communicate returns.
            SaveToFlashMsg saveMsg = new SaveToFlashMsg();
            saveMsg.ChangeCommID = ID;
            // Added timeout because the system has to erase the flash before it responds.
            saveMsg.AddedTimeout = 3000;
            SSXDriver.SuspendHeartbeat = true;
            bool success = saveMsg.Communicate();
            SSXDriver.SuspendHeartbeat = false;
            return success;
        }

        /// <summary>
        ///  Checks which categories of data are valid inside of a config file
        /// </summary>
        /// <param name="fileName">File to check</param>
        /// <returns>array in the format: [0]=settings; [1]=thresholds; [2]=lanes; [3]=zone cfg</returns>
        public static bool[] ValidCategories(string fileName)
        {
            // Checks a config file without contacting any sensor by repeating the reads
            // LoadSensorConfig makes, each passing its category's flag by reference. Lane, channel
            // and zone objects built here are discarded; only the returned flags matter. Keys read
            // with the scratch flag temp cannot mark a category invalid.
            bool[] valid = new bool[] {true, true, true, true};

            LoadSaveLog loadLog = new LoadSaveLog(fileName, "read");
            bool temp = true;

            //Settings Category
            try
            {
                // Settings are invalid when orientation or the minimum channel duration cannot be
                // parsed; these are the two values LoadSensorConfig parses with int.Parse and
                // double.Parse.
                int.Parse(loadLog.GetStringData("UI_Orientation", ref valid[0]));
            }
            catch
            {
                valid[0] = false;
            }
            loadLog.GetStringData("ApproachName", ref valid[0]);
            loadLog.GetStringData("Location", ref valid[0]);
            loadLog.GetStringData("Description", ref valid[0]);
            loadLog.GetStringData("RFChannel", 0, ref valid[0]);
            loadLog.GetStringData("Port1.Delay", minResponseDelay, ref valid[0]);
            loadLog.GetStringData("Port2.Delay", minResponseDelay, ref valid[0]);
            loadLog.GetStringData("DataPort", 0, ref valid[0]);
            loadLog.GetStringData("SourceMode", 0, ref valid[0]);
            loadLog.GetStringData("SensorHeight", (float)minSensorHeight, ref valid[0]);
            try
            {
                double.Parse(loadLog.GetStringData("Channel.MinimumDuration", ref valid[0]));
            }
            catch
            {
                valid[0] = false;
            }
            // The optional settings keys are read with temp, so files written before those
            // features existed still validate.
            loadLog.GetStringData("Channel.PulsedChannelPulseWidth", (float)defaultPulseChannelWidth, ref temp);
            loadLog.GetStringData("Units", ref temp);
            loadLog.GetStringData("WashOutTime", defaultWashoutTime, ref temp);
            loadLog.GetBoolData("SnowAlgorithm", false, ref temp);
            loadLog.GetBoolData("BlindSensorCheck", false, ref temp);
            loadLog.GetBoolData("QueueForming", true, ref temp);
            loadLog.GetStringData("PresenceUpdateTime", 100, ref temp);

            //Thresholds
            for (int i = 0; i < NumBeams; i++)
            {
                // Only the 16 threshold keys are checked through the category flag. The count of
                // values in each is not inspected here, unlike the 50-value minimum
                // LoadSensorConfig applies.
                loadLog.GetStringData("MotionThreshold" + i, ref valid[1]);
            }

            //Lanes
            for (int i = 0; i < MAX_LANES; i++)
            {
                Lane l = new Lane();
                // The lane reads mirror LoadSensorConfig, including the node count default of 2,
                // so a file that validates here can be parsed the same way there.
                l.ID = loadLog.GetStringData("Lane" + i + ".ID", 0, ref valid[2]);
                l.ID = i;
                l.State = (Lane.LaneState) loadLog.GetStringData("Lane" + i + ".State", 0, ref valid[2]);
                int nodeCount = loadLog.GetStringData("Lane" + i + ".NodeCount",
                    2, ref valid[2]);
                Node[] nodes = new Node[nodeCount];
                for (int j = 0; j < nodeCount; j++)
                {
                    nodes[j] = new Node();
                    float x = loadLog.GetStringData("Lane" + i + "Node" + j + ".LocationX", 0.0f, ref valid[2]);
                    float y = loadLog.GetStringData("Lane" + i + "Node" + j + ".LocationY", 0.0f, ref valid[2]);
                    nodes[j].Location = new FPoint(x, y);
                    nodes[j].Width = loadLog.GetStringData("Lane" + i + "Node" + j + "Width", 0.0f, ref valid[2]);
                }
                l.Nodes = nodes;
                l.StopbarStatus = (Lane.StopbarState) loadLog.GetStringData("Lane" + i + ".StopbarState", 0, ref valid[2]);
                float stopX = loadLog.GetStringData("Lane" + i + ".Stopbar.X", 0.0f, ref valid[2]);
                float stopY = loadLog.GetStringData("Lane" + i + ".Stopbar.Y", 0.0f, ref valid[2]);
                l.StopbarLocation = new FPoint(stopX, stopY);
                l.StopbarDistance = loadLog.GetStringData("Lane" + i + ".Stopbar.Distance", 0.0f, ref valid[2]);
                // Phase keys use temp, so files without a phase map still pass the lane check.
                l.ProtectedPhase = loadLog.GetStringData("Lane" + i + ".ProtectedPhase", -1, ref temp);
                l.PermissivePhase = loadLog.GetStringData("Lane" + i + ".PermissivePhase", -1, ref temp);
            }

            // The zone/channel category starts false and becomes true once any channel or zone has
            // an Enabled or State key. The polygon reads of non-disabled zones pass the same flag
            // by reference.
            valid[3] = false;

            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                Channel c = new Channel();
                if (loadLog.DoesTagExist("Channel" + i + ".Enabled"))
                {
                    valid[3] = true;
                    //Old file compatibility (V1.97 and lower)
                    if (loadLog.GetBoolData("Channel" + i + ".Enabled", ref temp))
                    {
                        c.State = Channel.ChannelState.ENABLED_NORMAL;
                    }
                    else
                    {
                        c.State = Channel.ChannelState.DISABLED_NORMAL;
                    }
                }
                else if (loadLog.DoesTagExist("Channel" + i + ".State"))
                {
                    valid[3] = true;
                    //New file format
                    c.State = (Channel.ChannelState) loadLog.GetStringData("Channel" + i + ".State", 0, ref temp);
                }
                else
                {
                    c.State = Channel.ChannelState.DISABLED_NORMAL;
                }
                c.ID = i;
                c.Extend = loadLog.GetStringData("Channel" + i + ".Extend", 0.0f, ref temp);
                c.Delay = loadLog.GetStringData("Channel" + i + ".Delay", 0.0f, ref temp);
                c.Phase = loadLog.GetStringData("Channel" + i + ".Phase", 0, ref temp);
                c.DetectorInput = loadLog.GetStringData("Channel" + i + ".DInput", 0, ref temp);
                c.Logic = loadLog.GetStringData("Channel" + i + ".Logic", 0, ref temp);
                c.Inverted = loadLog.GetBoolData("Channel" + i + ".Inverted", false, ref temp);

                // Reads 16 zone mappings per channel with the scratch flag, since no sensor
                // version is consulted here.
                bool[] save = new bool[MAX_ZONES];
                Array.Clear(save, 0, save.Length);

                for (int j = 0; j < save.Length; j++)
                {
                    save[j] = loadLog.GetBoolData("Channel" + i + ".Zone" + j, ref temp);
                }

                c.MappedZones = save;

                c.MinSpeed = loadLog.GetStringData("Channel" + i + ".MinSpeed", -1.0f, ref temp);
                c.MaxSpeed = loadLog.GetStringData("Channel" + i + ".MaxSpeed", -1.0f, ref temp);
            }

            for (int i = 0; i < MAX_ZONES; i++)
            {
                Zone z = new Zone();
                if (loadLog.DoesTagExist("Zone" + i + ".Enabled"))
                {
                    valid[3] = true;
                    //Old file compatibility (V1.97 and lower)
                    if (loadLog.GetBoolData("Zone" + i + ".Enabled", ref temp))
                    {
                        z.State = Zone.ZoneState.ENABLED;
                    }
                    else
                    {
                        z.State = Zone.ZoneState.DISABLED;
                    }
                }
                else if (loadLog.DoesTagExist("Zone" + i + ".State"))
                {
                    valid[3] = true;
                    //New file format
                    z.State = (Zone.ZoneState) loadLog.GetStringData("Zone" + i + ".State", 1, ref temp);
                }
                else
                {
                    z.State = Zone.ZoneState.DISABLED;
                }
                z.ID = i;
                // Delay and extend are read for every zone here, without a feature check, and
                // cannot affect the flags.
                z.Delay = loadLog.GetStringData("Zone" + i + ".Delay", 0.0f, ref temp);
                z.Extend = loadLog.GetStringData("Zone" + i + ".Extend", 0.0f, ref temp);
                if (z.State != Zone.ZoneState.DISABLED)
                {
                    FPoint[] points = new FPoint[4];
                    for (int j = 0; j < points.Length; j++)
                    {
                        float x = loadLog.GetStringData("Zone" + i + ".Point" + j + ".X", 0.0f, ref valid[3]);
                        float y = loadLog.GetStringData("Zone" + i + ".Point" + j + ".Y", 0.0f, ref valid[3]);
                        points[j] = new FPoint(x, y);
                    }
                    z.Polygon = points;
                }

                float measX = loadLog.GetStringData("Zone" + i + ".MeasurementPoint1.X", -1.0f, ref temp);
                float measY = loadLog.GetStringData("Zone" + i + ".MeasurementPoint1.Y", -1.0f, ref temp);
                z.MeasurementPoint1 = new FPoint(measX, measY);

                measX = loadLog.GetStringData("Zone" + i + ".MeasurementPoint2.X", -1.0f, ref temp);
                measY = loadLog.GetStringData("Zone" + i + ".MeasurementPoint2.Y", -1.0f, ref temp);
                z.MeasurementPoint2 = new FPoint(measX, measY);
            }
            // The flags are returned in the order settings, thresholds, lanes, zones/channels,
            // matching the categories array taken by SaveConfigToFile and LoadSensorConfig.
            return valid;
        }

        #endregion
    }
}
