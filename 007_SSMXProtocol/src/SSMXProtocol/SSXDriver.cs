/*
 * Static driver that holds the global state for talking to SSMX sensors, either over a WxCommPort
 * serial link or through an in-process SSMXSimulator, chosen by TelreRio.CommunicationType.
 * OpenPort prepares the link and ClosePort shuts it down, while each exchange is SendRequest
 * followed by ReceiveResponse. These write their outcome into the shared _commErrors.LastError, so
 * callers read LastError after each step. The static constructor builds the port, simulator, error
 * log and sensor list, then reads firmware file names and versions from resources embedded in the
 * TelreRio assembly. A list of SensorInfo plus SensorIndex selects the current sensor, which
 * supplies DestID, units and orientation, and a background heartbeat thread is started and stopped
 * through StartHeartBeat and StopHeartBeat.
 */
namespace SSMXProtocol
{
    using LorvoRa.Time;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using WxCommunication;

    /// <summary>
    /// Every member is static and the constructor is private, so the class acts as one process-wide
    /// driver instance.
    /// </summary>
    public class SSXDriver
    {
        private static bool _bikeEnabled;
        private static bool _isOpen;
        private static bool _statusFlag;
        private static bool _stopPush;
        public static bool _sensorSetupActive;
        public static SSMXSimulator _simulator;
        /// <summary>
        /// Sequence counter kept in a byte, so it always stays within 0 to 255.
        /// </summary>
        private static byte _sequenceNum;
        public static Channel[] _channelCfg;
        /// <summary>
        /// Shared error record: OpenPort, SendRequest and both ReceiveResponse overloads overwrite
        /// LastError, so it reflects only the most recent operation.
        /// </summary>
        private static CommErrors _commErrors;
        private static ErrorLog _errorLog;
        private static int _destID;
        private static int _heartbeatInterval;
        private static int _sourceID;
        private static int _stopPushInterval;
        /// <summary>
        /// OpenPort, ClosePort and DecrementSSXSequence run their bodies under this lock;
        /// SendRequest and ReceiveResponse do not take it themselves.
        /// </summary>
        public static object _commLock;
        private static Protocol _proto;
        private static PushCfg _dataPort;
        private static string _currentPort;
        private static string _firmwareVersion;
        public const int _numBeams = 0x10;
        public const int _numBins = 80;
        /// <summary>
        /// 70 used bins times 2 feet per bin gives 140 feet, equal to _maxDetectionRangeFt; all 80
        /// bins would cover 160 feet.
        /// </summary>
        public const int _numBinsUsed = 70;
        public const float _feetPerBin = 2f;
        public const int _numDisplayedPixels = 200;
        public const float _maxOriginalDetectionRangeFt = 100f;
        public const float _maxDetectionRangeFt = 140f;
        /// <summary>
        /// 200 displayed pixels spread over the 140-foot range gives 200 / 140 = 1.4285715 pixels
        /// per foot.
        /// </summary>
        public const float _pixelsPerFoot = 1.4285715f;
        /// <summary>
        /// Ratio of the extended range to the earlier range: 140 / 100 = 1.4.
        /// </summary>
        public const float _extendedRangeScaleFactor = 1.4f;
        public const int TOP_STICKER = 0;       // sensor orientation (UIOrientation): sticker up, then clockwise
        public const int RIGHT_STICKER = 1;
        public const int BOTTOM_STICKER = 2;
        public const int LEFT_STICKER = 3;
        private const string _ssmName = "SSMX";
        private const string _productModel = "SS225";
        private const string _configFileVersion = "V1.1.1";
        private static SensorVersion _ssmSystemVersion;
        public const string _debugFileVersionString = "2.1";
        /// <summary>
        /// FileVersion values accepted by ConfigFileSupported; the comparison is exact and
        /// case-sensitive.
        /// </summary>
        public static string[] _compatibleConfigAndSimulatorFileVersions;
        public const string VersionExtraStr = "";
        private const string _trackerLogFileTag = "TrackerLogFile";
        private const string _trackerLogFileVersionNumber = "1.0.0";
        public const string _trackerLogFileVersionString = "SSMXTrackerLogFileV1.0.0";
        private static DateTime _ssmDspCodeVersion;
        private static VersionInfoStruct _ssmAlgorithmCodeVersion;
        private static VersionInfoStruct _ssmFpgaCodeVersion;
        private static VersionInfoStruct _ssmFpaaCodeVersion;
        private static VersionInfoStruct _ssmFpaaNewCodeVersion;
        private static DateTime _sensorDspCodeVersion;
        private static VersionInfoStruct _sensorAlgorithmCodeVersion;
        private static VersionInfoStruct _sensorFpgaCodeVersion;
        private static VersionInfoStruct _sensorFpaaCodeVersion;
        private static string _dspFile;
        private static string _dspCompressedFile;
        private static string _fpgaFile;
        private static string _fpgaCompressedFile;
        private static string _fpaaFile;
        private static string _fpaaNewFile;
        /// <summary>
        /// Response computed by the simulator during SendRequest, handed back later by the
        /// parameterless ReceiveResponse.
        /// </summary>
        private static Packet _simulatorPacket;
        private static Packet _lastRequest;
        private static int _autoUpgrade;
        public static WxCommPort _wxComm;
        public static Zone[] _zoneCfg;
        private const string _registryBaseKeyName = "Software\\OBDELIN\\SSMMatrix\\";
        /// <summary>
        /// Feet-to-meters factor, about 0.3048 meters per foot.
        /// </summary>
        public const double _ftToMeters = 0.30479999953670401;
        private static List<SensorInfo> _sensorList;
        private static HeartbeatThread _heartbeatThread;
        private static Thread _heartThread;
        /// <summary>
        /// Guards _heartbeatResponse so reads and writes from different threads are serialized.
        /// </summary>
        private static readonly object _heartLocker;
        private static bool _heartbeatResponse;
        private static int _sensorIndex;

        private SSXDriver()
        {
        }

        /// <summary>
        /// Runs once before the first use of any member, so the 16 channel and 16 zone slots, the
        /// port, simulator, error log and sensor list exist before any method is called. Because it
        /// ends by calling QuerySSMFirmwareVersions, any exception thrown while reading the
        /// embedded firmware resources surfaces as a TypeInitializationException on first access to
        /// the class.
        /// </summary>
        static SSXDriver()
        {
            string[] strArray1 = new string[13];
            strArray1[0] = "Virtual v1.1.1";
            strArray1[1] = "Virtual v1.1.0";
            strArray1[2] = "Virtual v1.0.1";
            strArray1[3] = "Virtual v1.0.0";
            strArray1[4] = "SSMXTrackerLogFileV1.0.0";
            strArray1[5] = "SSMXv1.1";
            strArray1[6] = "SSMXv1.0";
            strArray1[7] = "SSMXV1.0.0";
            strArray1[8] = "SSMXV1.0.1";
            strArray1[9] = "SSMXV1.0.2";
            strArray1[10] = "SSMXV1.1.0";
            strArray1[11] = "SSMXV1.1.1";
            strArray1[12] = "SSMXV1.1.2";
            _compatibleConfigAndSimulatorFileVersions = strArray1;
            _heartLocker = new object();
            _heartbeatResponse = true;
            _sensorSetupActive = false;
            _channelCfg = new Channel[0x10];
            _commLock = new object();
            _zoneCfg = new Zone[0x10];
            _wxComm = new WxCommPort();
            // Both terminators are set to 0 on the port object before any port is opened.
            _wxComm.TxTerminator = 0;
            _wxComm.RxTerminator = 0;
            _wxComm.PortType = CommType.DIRECTSERIAL;
            _simulator = new SSMXSimulator("default");
            _commErrors = new CommErrors();
            _commErrors.LastError = 0;
            _errorLog = new ErrorLog(0x7d);
            _isOpen = false;
            _dataPort = PushCfg.undefined;
            _heartbeatThread = new HeartbeatThread();
            _sensorList = new List<SensorInfo>();
            QuerySSMFirmwareVersions();
        }

        public static string RegistryBaseKeyName
        {
            get { return _registryBaseKeyName; }
        }

        public static string SSMName
        {
            get { return _ssmName; }
        }

        public static string ConfigFileVersion
        {
            get { return _configFileVersion; }
        }

        public static string ProductModel
        {
            get { return _productModel; }
        }

        public static SensorVersion SSMSystemVersion
        {
            get { return _ssmSystemVersion; }
            set { _ssmSystemVersion = value; }
        }

        public static DateTime SSMDspCodeVersion
        {
            get { return _ssmDspCodeVersion; }
            set { _ssmDspCodeVersion = value; }
        }

        public static VersionInfoStruct SSMFpgaCodeVersion
        {
            get { return _ssmFpgaCodeVersion; }
            set { _ssmFpgaCodeVersion = value; }
        }

        public static VersionInfoStruct SSMFpaaCodeVersion
        {
            get { return _ssmFpaaCodeVersion; }
            set { _ssmFpaaCodeVersion = value; }
        }

        public static VersionInfoStruct SSMFpaaNewCodeVersion
        {
            get { return _ssmFpaaNewCodeVersion; }
            set { _ssmFpaaNewCodeVersion = value; }
        }

        public static DateTime SensorDspCodeVersion
        {
            get { return _sensorDspCodeVersion; }
            set { _sensorDspCodeVersion = value; }
        }

        public static VersionInfoStruct SensorAlgorithmCodeVersion
        {
            get { return _sensorAlgorithmCodeVersion; }
            set { _sensorAlgorithmCodeVersion = value; }
        }

        public static VersionInfoStruct SensorFpgaCodeVersion
        {
            get { return _sensorFpgaCodeVersion; }
            set { _sensorFpgaCodeVersion = value; }
        }

        public static VersionInfoStruct SensorFpaaCodeVersion
        {
            get { return _sensorFpaaCodeVersion; }
            set { _sensorFpaaCodeVersion = value; }
        }

        public static string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; }
        }

        public static string DSPFirmwareFile
        {
            get { return _dspFile; }
            set { _dspFile = value; }
        }

        public static string DSPCompressedFirmwareFile
        {
            get { return _dspCompressedFile; }
            set { _dspCompressedFile = value; }
        }

        public static string FPGAFirmwareFile
        {
            get { return _fpgaFile; }
            set { _fpgaFile = value; }
        }

        public static string FPGACompressedFirmwareFile
        {
            get { return _fpgaCompressedFile; }
            set { _fpgaCompressedFile = value; }
        }

        public static string FPAAFirmwareFile
        {
            get { return _fpaaFile; }
            set { _fpaaFile = value; }
        }

        public static string FPAANewFirmwareFile
        {
            get { return _fpaaNewFile; }
            set { _fpaaNewFile = value; }
        }

        public static Protocol Proto
        {
            get { return _proto; }
            set { _proto = value; }
        }

        public static bool SuspendHeartbeat
        {
            get { return _heartbeatThread.PauseThread; }
            set { _heartbeatThread.PauseThread = value; }
        }

        public static bool StopPush
        {
            get { return _stopPush; }
            set { _stopPush = value; }
        }

        public static bool StatusFlag
        {
            get { return _statusFlag; }
            set { _statusFlag = value; }
        }

        public static string CurrentPort
        {
            get { return _currentPort; }
            set { _currentPort = value; }
        }

        public static PushCfg DataPort
        {
            get { return _dataPort; }
            set { _dataPort = value; }
        }

        public static int AutoUpgrade
        {
            get { return _autoUpgrade; }
            set { _autoUpgrade = value; }
        }

        public static bool BikeEnabled
        {
            get { return _bikeEnabled; }
            set { _bikeEnabled = value; }
        }

        /// <summary>
        /// Returns null when no sensor has been added; otherwise it indexes the list with
        /// SensorIndex, which must lie inside the list for the lookup to succeed.
        /// </summary>
        public static SensorInfo CurrentSensor
        {
            get
            {
                if (_sensorList.Count == 0)
                {
                    return null;
                }
                // SensorIndex starts at 0, so after the first AddSensor that sensor becomes the
                // current one.
                return _sensorList[SensorIndex];
            }
        }

        public static List<SensorInfo> SensorList
        {
            get { return _sensorList; }
        }

        /// <summary>
        /// The setter silently ignores values outside 0 to Count-1; with three sensors, setting 3
        /// or -1 leaves the index unchanged, and any set made before a sensor is added is dropped.
        /// </summary>
        public static int SensorIndex
        {
            get { return _sensorIndex; }
            set
            {
                if ((value >= 0) && (value < _sensorList.Count))
                {
                    _sensorIndex = value;
                }
            }
        }

        /// <summary>
        /// Dereferences CurrentSensor without a null check, so this and UIOrientation need at least
        /// one sensor in the list or they throw NullReferenceException.
        /// </summary>
        public static bool MetricUnits
        {
            get { return CurrentSensor.Settings.Units == MeasurementUnits.Metric; }
        }

        /// <summary>
        /// Values follow the TOP_STICKER to LEFT_STICKER constants, 0 to 3 going clockwise from
        /// sticker up.
        /// </summary>
        public static int UIOrientation
        {
            get { return CurrentSensor.Settings.Orientation; }
            set { CurrentSensor.Settings.Orientation = value; }
        }

        public static WxCommPort.WxCommSettingsStruct SettingsStruct
        {
            get { return _wxComm.SettingsStruct; }
            set
            {
                if (value._portType == CommType.SIMULATION)
                {
                    _wxComm.SettingsStruct = value;
                }
                else
                {
                    _wxComm.SettingsStruct = value;
                }
            }
        }

        public static ErrorLog DriverErrorLog
        {
            get { return _errorLog; }
        }

        /// <summary>
        /// Any value from 1 to 99, and any negative value, is raised to 100, while 0 is kept as 0;
        /// for example 50 becomes 100 and 0 stays 0.
        /// </summary>
        public static int HeartbeatInterval
        {
            get { return _heartbeatInterval; }
            set
            {
                _heartbeatInterval = value;
                if ((_heartbeatInterval < 100) && (_heartbeatInterval != 0))
                {
                    _heartbeatInterval = 100;
                }
            }
        }

        /// <summary>
        /// Unlike HeartbeatInterval there is no exception for 0: every value below 100, including
        /// 0, is stored as 100.
        /// </summary>
        public static int StopPushInterval
        {
            get { return _stopPushInterval; }
            set
            {
                _stopPushInterval = value;
                if (_stopPushInterval < 100)
                {
                    _stopPushInterval = 100;
                }
            }
        }

        public static Packet LastRequest
        {
            get { return _lastRequest; }
            set { _lastRequest = value; }
        }

        /// <summary>
        /// Reads and writes the shared _commErrors record that the send and receive methods also
        /// update.
        /// </summary>
        public static int LastError
        {
            get { return _commErrors.LastError; }
            set
            {
                _commErrors.LastError = value;
                if (value != 0)
                {
                    value = 0;
                }
            }
        }

        public static CommErrors Errors
        {
            get { return _commErrors; }
        }

        public static int RxUserDelay
        {
            get { return _wxComm.RxUserDelay; }
            set { _wxComm.RxUserDelay = value; }
        }

        public static bool IsOpen
        {
            get { return _isOpen; }
        }

        public static int SourceID
        {
            get { return _sourceID; }
            set { _sourceID = value; }
        }

        /// <summary>
        /// Returns the ID of the current sensor, or 0xffffff when the list is empty; ClosePort
        /// addresses its stop message to the same 0xffffff value.
        /// </summary>
        public static int DestID
        {
            get
            {
                if (CurrentSensor != null)
                {
                    return CurrentSensor.ID;
                }
                return 0xffffff;
            }
            set { _destID = value; }
        }

        public static byte SequenceNum
        {
            get { return _sequenceNum; }
            set
            {
                if ((value > 0xff) || (value < 0))
                {
                    value = 0;
                }
                _sequenceNum = value;
            }
        }

        /// <summary>
        /// Returns 1 when the link is ready and 0 otherwise, and sets IsOpen to match. Both modes
        /// first copy TelreRio.SettingsStruct into the port object. In simulation mode the
        /// simulator is started only if it is not yet running and at least one sensor exists;
        /// otherwise the result is 1 without a start. On failure the current LastError is added to
        /// the driver error log.
        /// </summary>
        public static int OpenPort()
        {
            int num = 0;
            lock (_commLock)
            {
                if (TelreRio.CommunicationType == CommType.SIMULATION)
                {
                    _wxComm.SettingsStruct = TelreRio.SettingsStruct;
                    if (!_simulator.IsRunning && (_sensorList.Count > 0))
                    {
                        // Success is taken only when Start returns 1; the simulator's own error
                        // code becomes LastError either way.
                        num = _simulator.Start();
                        _commErrors.LastError = _simulator._lastError;
                    }
                    else
                    {
                        num = 1;
                    }
                }
                else
                {
                    _wxComm.SettingsStruct = TelreRio.SettingsStruct;
                    if (_wxComm.OpenPort() == 1)
                    {
                        num = 1;
                    }
                    _commErrors.LastError = (int) _wxComm.LastError;
                }
                // IsOpen is cleared before the check, so a failed reopen leaves the driver marked
                // closed even if it was open before.
                _isOpen = false;
                if (num == 1)
                {
                    _isOpen = true;
                    // Only a real port receives the B2 command, sent twice 100 ms apart; ClosePort
                    // sends B3 the same way before closing.
                    if (TelreRio.CommunicationType != CommType.SIMULATION)
                    {
                        byte[] buffer = Encoding.ASCII.GetBytes("B2\r");
                        _wxComm.Send(buffer, buffer.Length);
                        Thread.Sleep(100);
                        _wxComm.Send(buffer, buffer.Length);
                    }
                }
                else
                {
                    Errors.LastError = LastError;
                    _errorLog.AddEntry(_commErrors.LastError, 0, null);
                }
            }
            return num;
        }

        /// <summary>
        /// StopHeartBeat runs first and waits for the heartbeat thread to end before _commLock is
        /// taken. Returns the result of the simulator's Stop or of the port's ClosePort, or 0 when
        /// the simulator was not running, and clears IsOpen in every case.
        /// </summary>
        public static int ClosePort()
        {
            int num = 0;
            StopHeartBeat();
            lock (_commLock)
            {
                if (_wxComm.PortType == CommType.SIMULATION)
                {
                    if (_simulator.IsRunning)
                    {
                        num = _simulator.Stop();
                    }
                }
                else
                {
                    byte[] buffer = Encoding.ASCII.GetBytes("B3\r");
                    _wxComm.Send(buffer, buffer.Length);
                    Thread.Sleep(100);
                    _wxComm.Send(buffer, buffer.Length);
                    Thread.Sleep(100);
                    // After the two B3 commands, a stop message with Duration 0 is sent to
                    // destination 0xffffff in send mode with errors ignored. It goes out twice 100
                    // ms apart before the port is closed, so the whole real-port sequence takes
                    // about 400 ms of sleeps.
                    StopAllPushMsg stopMsg = new StopAllPushMsg { Duration = 0, RequestPacket = { Header = { DestID = 0xffffff } }, Mode = SSXMsg.MsgMode.send, IgnoreError = true };
                    stopMsg.Communicate();
                    Thread.Sleep(100);
                    stopMsg.Communicate();
                    num = _wxComm.ClosePort();
                }
                _isOpen = false;
            }
            return num;
        }

        /// <summary>
        /// The byte cast wraps in the default unchecked context, so decrementing from 0 gives 255.
        /// </summary>
        public static void DecrementSSXSequence()
        {
            lock (_commLock)
            {
                SequenceNum = (byte) (_sequenceNum - 1);
            }
        }

        /// <summary>
        /// Transmits one request and leaves the outcome in LastError: 0 on success, otherwise an
        /// error code. 0x191 is set first as a default that every later branch overwrites.
        /// </summary>
        public static void SendRequest(Packet request)
        {
            _commErrors.LastError = 0x191;
            if (TelreRio.CommunicationType == CommType.SIMULATION)
            {
                // A request sent while the port is open but the simulator is stopped restarts it,
                // provided sensors exist.
                if (_isOpen && !_simulator.IsRunning && (_sensorList.Count > 0))
                {
                    _simulator.Start();
                }
                // The simulator produces its reply at once; it is stored so that the parameterless
                // ReceiveResponse can return it later.
                Packet packet = _simulator.ProcessRequest(request, false);
                _simulatorPacket = packet;
                // An errorResult payload of exactly two bytes is read as a big-endian 16-bit code;
                // for example data bytes 0x01 and 0xF8 give (1 << 8) + 0xF8 = 0x1F8.
                if (((packet != null) && (packet.Payload != null)) && ((packet.Payload.Data != null) && (packet.Payload.Access == AccessType.errorResult)) && (packet.Payload.Data.Length == 2))
                {
                    _commErrors.LastError = (packet.Payload.Data[0] << 8) + packet.Payload.Data[1];
                }
                else
                {
                    _commErrors.LastError = 0;
                }
            }
            else
            {
                _commErrors.LastError = 0x191;
                // Unread bytes are discarded before sending so that leftovers from an earlier
                // exchange cannot be taken as part of this request's response.
                _wxComm.FlushRxBuffer();
                if (_wxComm.Send(request.Buffer, request.Length) > 0)
                {
                    _commErrors.LastError = 0;
                }
                else
                {
                    // 0x3f7 is used when nothing was sent and the port reports no error of its
                    // own; a port error code replaces it when one exists.
                    _commErrors.LastError = 0x3f7;
                    if (_wxComm.LastError != WxError.WXERR_NO_ERROR)
                    {
                        _commErrors.LastError = (int) _wxComm.LastError;
                    }
                }
            }
            if (_commErrors.LastError == 0x1f9)
            {
                _commErrors.LastError = 0x1f9;
            }
        }

        /// <summary>
        /// When the simulator is running it answers the request directly, with true as the second
        /// argument, and its error payload is decoded the same way as in SendRequest. Otherwise the
        /// serial path of the parameterless overload is used.
        /// </summary>
        public static Packet ReceiveResponse(Packet request)
        {
            Packet packet;
            if ((_simulator != null) && _simulator.IsRunning)
            {
                packet = _simulator.ProcessRequest(request, true);
                if (((packet != null) && (packet.Payload != null)) && ((packet.Payload.Data != null) && (packet.Payload.Access == AccessType.errorResult)) && (packet.Payload.Data.Length == 2))
                {
                    _commErrors.LastError = (packet.Payload.Data[0] << 8) + packet.Payload.Data[1];
                }
                else
                {
                    _commErrors.LastError = 0;
                }
                return packet;
            }
            packet = ReceiveResponse();
            return packet;
        }

        /// <summary>
        /// Reads one framed response from the serial port. The frame is an 11-byte header (10
        /// header bytes plus a header CRC byte) that starts with 'Z' and the protocol digit, then
        /// PayloadSz payload bytes and one payload CRC byte. Returns null on a short first read, a
        /// bad header CRC or a port error. If alignment fails it returns an unfilled Packet with
        /// LastError set, so callers must check LastError as well as null. In simulation mode it
        /// returns the packet stored by SendRequest.
        /// </summary>
        public static Packet ReceiveResponse()
        {
            // Defaults to the Z3 marker, so a protocol outside Z1 to Z4 is read as Z3; the byte is
            // the ASCII digit following 'Z' (0x31 to 0x34, with Z2 written as 50 = 0x32).
            byte num = 0x33;
            string str = "Z3";
            if (TelreRio.CommunicationType == CommType.SIMULATION)
            {
                if (_simulatorPacket != null)
                {
                    _commErrors.LastError = 0;
                }
                return _simulatorPacket;
            }
            switch (_proto)
            {
                case Protocol.Z1:
                    num = 0x31;
                    str = "Z1";
                    break;

                case Protocol.Z2:
                    num = 50;
                    str = "Z2";
                    break;

                case Protocol.Z3:
                    num = 0x33;
                    str = "Z3";
                    break;

                case Protocol.Z4:
                    num = 0x34;
                    str = "Z4";
                    break;
            }
            byte[] buffer = new byte[11];
            // Base timeout of 0x21 (33) plus the user delay for the first 11 bytes.
            _wxComm.RxTimeout = 0x21 + _wxComm.RxUserDelay;
            int num2 = _wxComm.Receive(ref buffer, 11);
            int numBytesRecvd = _wxComm.NumBytesRecvd;
            if ((num2 == 0) || (numBytesRecvd != 11))
            {
                _commErrors.LastError = (int) _wxComm.LastError;
                return null;
            }
            int num3 = 0;
            // Up to 0x19 (25) attempts to align the 11-byte window on the marker before giving up.
            while ((num2 != 0) && (num3 < 0x19))
            {
                num3++;
                string str2 = "";
                // Each byte is cast straight to a char, so string positions match buffer positions
                // one for one and IndexOf gives buffer offsets.
                for (int i = 0; i < buffer.Length; i++)
                {
                    str2 = str2 + ((char) buffer[i]).ToString();
                }
                _commErrors.LastError = 0;
                int startIndex = str2.IndexOf(str);
                if (startIndex < 0)
                {
                    // When the marker is absent but the first 'Z' is the last byte, the frame may
                    // have been cut after the 'Z'. One more byte is read and, if it is the
                    // protocol digit, the remaining 9 bytes are read and the header is rebuilt as
                    // 'Z' (90), digit and those 9 bytes, for 11 in total.
                    if (str2.IndexOf("Z") == (buffer.Length - 1))
                    {
                        _wxComm.RxTimeout = 10;
                        num2 = _wxComm.Receive(ref buffer, 1);
                        numBytesRecvd = _wxComm.NumBytesRecvd;
                        if ((num2 != 0) && (buffer[0] == num))
                        {
                            byte[] buffer2 = new byte[9];
                            _wxComm.RxTimeout = 0x1b;
                            num2 = _wxComm.Receive(ref buffer2, 9);
                            numBytesRecvd = _wxComm.NumBytesRecvd;
                            if ((num2 != 0) && (numBytesRecvd == 9))
                            {
                                numBytesRecvd = 11;
                                buffer[0] = 90;
                                buffer[1] = num;
                                buffer2.CopyTo(buffer, 2);
                                break;
                            }
                            // 0x236 marks a failed completion after a trailing 'Z'; 0x241 below
                            // marks a window with no usable 'Z' at the end.
                            _commErrors.LastError = 0x236;
                        }
                        else
                        {
                            _commErrors.LastError = 0x236;
                        }
                    }
                    else
                    {
                        _commErrors.LastError = 0x241;
                    }
                }
                else if (startIndex > 0)
                {
                    int num5;
                    str2 = str2.Substring(startIndex);
                    int count = 11 - str2.Length;
                    byte[] buffer3 = new byte[count];
                    _wxComm.RxTimeout = count * 3;
                    num2 = _wxComm.Receive(ref buffer3, count);
                    numBytesRecvd = _wxComm.NumBytesRecvd;
                    if ((num2 != 0) && (numBytesRecvd == count))
                    {
                        numBytesRecvd = buffer.Length;
                        for (num5 = 0; num5 < str2.Length; num5++)
                        {
                            buffer[num5] = (byte) str2[num5];
                        }
                        buffer3.CopyTo(buffer, str2.Length);
                        break;
                    }
                    _commErrors.LastError = 0x24c;
                }
                else
                {
                    // Marker at index 0 means the window is already aligned, so the loop stops
                    // with the bytes as read.
                    break;
                }
                // A failed attempt discards the window and reads a fresh 11 bytes to try again.
                _wxComm.RxTimeout = 0x21;
                num2 = _wxComm.Receive(ref buffer, 11);
            }
            // Any alignment error forces the header step below to be skipped, so the new, unfilled
            // Packet is returned.
            if (_commErrors.LastError != 0)
            {
                num2 = 0;
            }
            Packet packet = new Packet(_proto);
            if ((num2 != 0) && (numBytesRecvd == 11))
            {
                int index = 0;
                while (index < 10)
                {
                    packet.Header.Buffer[index] = buffer[index];
                    index++;
                }
                // Byte 10 is the header CRC; a mismatch sets 0x1f8 and returns null without
                // reading the payload.
                packet.HeaderCRC = buffer[10];
                if (!packet.ValidateHeaderCRC())
                {
                    _commErrors.LastError = 0x1f8;
                    return null;
                }
                buffer = new byte[packet.Header.PayloadSz];
                buffer = new byte[packet.Header.PayloadSz];
                // Payload timeout scales with size, 3 per byte plus the user delay; for example a
                // 20-byte payload gets 60 plus the delay.
                _wxComm.RxTimeout = (packet.Header.PayloadSz * 3) + _wxComm.RxUserDelay;
                num2 = _wxComm.Receive(ref buffer, (int) packet.Header.PayloadSz);
                numBytesRecvd = _wxComm.NumBytesRecvd;
                if ((num2 != 0) && (numBytesRecvd == packet.Header.PayloadSz))
                {
                    packet.Payload.BufferWrite(buffer);
                    _wxComm.RxTimeout = 10 + _wxComm.RxUserDelay;
                    num2 = _wxComm.Receive(ref buffer, 1);
                    numBytesRecvd = _wxComm.NumBytesRecvd;
                    if ((num2 != 0) && (numBytesRecvd == 1))
                    {
                        // The payload CRC is stored on the packet; this method checks only the
                        // header CRC.
                        packet.PayloadCRC = buffer[0];
                        _commErrors.LastError = 0;
                    }
                }
                // A port error anywhere in the payload or CRC reads discards the packet and
                // returns null with the port's code.
                if (_wxComm.LastError != WxError.WXERR_NO_ERROR)
                {
                    _commErrors.LastError = (int) _wxComm.LastError;
                    return null;
                }
            }
            return packet;
        }

        /// <summary>
        /// Scans the manifest resource names of the TelreRio assembly to record the DSP, FPGA and
        /// FPAA firmware file names and to derive their versions. The DSP version and time stamp
        /// come from the text of the .ssf resource, while the FPGA and FPAA versions come from
        /// trimmed resource names. The loop stops early once all four plain names and both
        /// compressed names have been seen.
        /// </summary>
        private static void QuerySSMFirmwareVersions()
        {
            string str = "";
            string str2 = "";
            string str3 = "";
            string str4 = "";
            bool flag = false;
            bool flag2 = false;
            string str5 = "DSP";
            Assembly assembly = Assembly.Load("TelreRio");
            string[] manifestResourceNames = assembly.GetManifestResourceNames();
            for (int i = 0; i < manifestResourceNames.Length; i++)
            {
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE." + str5 + ".Matrix") && manifestResourceNames[i].EndsWith(".ssf"))
                {
                    _dspFile = str = manifestResourceNames[i];
                    using (Stream stream = assembly.GetManifestResourceStream(manifestResourceNames[i]))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string str7;
                        bool flag3 = false;
                        // Reading ends only at the FirmwareTimeStamp line, so the .ssf resource
                        // must contain that line after FirmwareVersion, or ReadLine runs to the
                        // end of the stream and the loop fails there.
                        while (!flag3)
                        {
                            str7 = reader.ReadLine();
                            if (str7.StartsWith("FirmwareVersion"))
                            {
                                // The text after '=' must hold three dot-separated integers,
                                // major.minor.revision, or Convert.ToInt32 or the index throws.
                                string[] strArray = str7.Split('=')[1].Split('.');
                                int major = Convert.ToInt32(strArray[0]);
                                int minor = Convert.ToInt32(strArray[1]);
                                int revision = Convert.ToInt32(strArray[2]);
                                SSMSystemVersion = new SensorVersion(major, minor, revision);
                            }
                            else if (str7.StartsWith("FirmwareTimeStamp"))
                            {
                                // Splitting on '-', '_' and ':' must yield six integers in the
                                // order month, day, year, hour, minute, second, which are then
                                // reordered into the DateTime constructor.
                                string[] strArray2 = str7.Split('=')[1].Split(new char[] { '-', '_', ':' });
                                int num5 = Convert.ToInt32(strArray2[0]);
                                int day = Convert.ToInt32(strArray2[1]);
                                int year = Convert.ToInt32(strArray2[2]);
                                int hour = Convert.ToInt32(strArray2[3]);
                                int minute = Convert.ToInt32(strArray2[4]);
                                int second = Convert.ToInt32(strArray2[5]);
                                SSMDspCodeVersion = new DateTime(year, num5, day, hour, minute, second);
                                flag3 = true;
                            }
                        }
                    }
                }
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE." + str5 + ".Matrix") && manifestResourceNames[i].EndsWith(".cssf"))
                {
                    _dspCompressedFile = manifestResourceNames[i];
                    flag = true;
                }
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE.FPGA.SSX_FPGA"))
                {
                    _fpgaFile = str2 = manifestResourceNames[i];
                    // The first 0x2f (47) characters and then 4 characters at index 10 are
                    // removed, and the remainder is passed to VersionInfoStruct.
                    str2 = str2.Remove(0, 0x2f);
                    str2 = str2.Remove(10, 4);
                }
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE.FPGA.CSSX_FPGA"))
                {
                    _fpgaCompressedFile = manifestResourceNames[i];
                    flag2 = true;
                }
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE.FPAA.SSX_FPAA"))
                {
                    _fpaaFile = str3 = manifestResourceNames[i];
                    str3 = str3.Remove(0, 0x2f);
                    str3 = str3.Remove(10, 4);
                }
                if (manifestResourceNames[i].StartsWith("TelreRio.SSX_FIRMWARE.FPAA_NEW.SSX_FPAA"))
                {
                    _fpaaNewFile = str4 = manifestResourceNames[i];
                    // Removes 0x33 (51) leading characters instead of 47, which is 4 more,
                    // matching the extra "_NEW" in this resource prefix.
                    str4 = str4.Remove(0, 0x33);
                    str4 = str4.Remove(10, 4);
                }
                // All four plain file names and both compressed-file flags must be found before
                // the scan can end early.
                if (((str != "") && (str2 != "") && (str3 != "") && (str4 != "")) & flag & flag2)
                {
                    break;
                }
            }
            SSMFpgaCodeVersion = new VersionInfoStruct(str2);
            SSMFpaaCodeVersion = new VersionInfoStruct(str3);
            SSMFpaaNewCodeVersion = new VersionInfoStruct(str4);
        }

        /// <summary>
        /// Appends without changing SensorIndex, so the current sensor stays the same unless the
        /// list was empty.
        /// </summary>
        public static void AddSensor(SensorInfo sensorInfo)
        {
            _sensorList.Add(sensorInfo);
        }

        /// <summary>
        /// Resets the index to 0 so the next added sensor becomes the current one.
        /// </summary>
        public static void ClearSensors()
        {
            _sensorList.Clear();
            _sensorIndex = 0;
        }

        /// <summary>
        /// If a previous heartbeat thread is still alive (Join(0) returns false), it is cancelled
        /// and awaited before a new one starts, with thread exceptions swallowed. The same
        /// _heartbeatThread object is reused, so CancelHeartbeat is cleared before Start. Otherwise
        /// the cancel flag left by the old thread would remain set on the new one.
        /// </summary>
        public static void StartHeartBeat()
        {
            try
            {
                if (_heartThread != null)
                {
                    if (!_heartThread.Join(0))
                    {
                        try
                        {
                            _heartbeatThread.Cancel();
                            _heartThread.Join();
                        }
                        catch (SystemException)
                        {
                        }
                    }
                }
            }
            catch (ThreadStateException)
            {
            }
            _heartThread = new Thread(_heartbeatThread.Work);
            _heartbeatThread.CancelHeartbeat = false;
            // As a background thread it does not keep the process alive on exit.
            _heartThread.IsBackground = true;
            _heartThread.Name = "Heartbeat";
            _heartThread.Start();
        }

        /// <summary>
        /// Does nothing if no thread was ever started or it has already finished; otherwise it
        /// cancels the thread and blocks until it ends. The thread reference is kept, so
        /// StartHeartBeat can check it again later.
        /// </summary>
        public static void StopHeartBeat()
        {
            try
            {
                if (_heartThread != null)
                {
                    if (!_heartThread.Join(0))
                    {
                        try
                        {
                            _heartbeatThread.Cancel();
                            _heartThread.Join();
                        }
                        catch (SystemException)
                        {
                        }
                    }
                }
            }
            catch (ThreadStateException)
            {
            }
        }

        public static bool HeartbeatResponse
        {
            get
            {
                lock (_heartLocker)
                {
                    return _heartbeatResponse;
                }
            }
            set
            {
                lock (_heartLocker)
                {
                    _heartbeatResponse = value;
                }
            }
        }

        /// <summary>
        /// Write-only pass-through to the heartbeat object; any exception from the assignment is
        /// swallowed.
        /// </summary>
        public static bool StopPushOnly
        {
            set
            {
                try
                {
                    _heartbeatThread.StopPushOnly = value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns true only when the file's FileVersion entry exactly matches one of the
        /// compatible strings; for example "SSMXV1.1.1" matches, while "ssmxv1.1.1" does not,
        /// because string == is ordinal and case-sensitive.
        /// </summary>
        public static bool ConfigFileSupported(string fileName)
        {
            LoadSaveLog log = new LoadSaveLog(fileName, "read");
            bool[] isOk = new bool[] { true, true, true, true };
            bool flag2 = false;
            string stringData = log.GetStringData("FileVersion", ref isOk[0]);
            for (int i = 0; i < _compatibleConfigAndSimulatorFileVersions.Length; i++)
            {
                if (stringData == _compatibleConfigAndSimulatorFileVersions[i])
                {
                    flag2 = true;
                    break;
                }
            }
            return flag2;
        }
    }
}
