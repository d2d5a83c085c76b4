/*
 * Holds the integer status codes used by the protocol layer, grouped in numeric bands: 0 to 34 for
 * sensor result codes, 400 to 588 for SSMX connection and packet codes, 1000 to 1029 for serial,
 * network and modem transport codes, and 1100 to 1108 for simulation codes. ErrorToString turns
 * any of these codes into display text. An instance also keeps the latest code and two tallies,
 * which change only when callers assign the properties. LastErrorString calls ErrorToString on
 * every read instead of storing text. ErrorToString reads no fields, so ErrorLogEntry builds a
 * throwaway instance just to translate a code.
 */
using System;
using System.Linq;

namespace SSMXProtocol
{
    /// <summary>
    /// Comm errors are used for error detecting 
    /// in many HID error detecting routines. It is
    /// also usefull for debugging communications.
    /// It contains all of the current error codes and 
    /// the ability to convert it to a string.
    /// </summary>
    public class CommErrors
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CommErrors()
        {
            //start with no errors
            _lastErrorCode = SUCCESS;
            // Both tallies start at zero, and nothing in this class ever raises them. Callers
            // advance them through the setters, so an expression like ErrorCount++ reads the
            // getter and writes the sum back through the setter.
            _totalMessages = 0;
            // ErrorCount is independent of LastError. Assigning a failure code to LastError leaves
            // this count unchanged, and setting LastError back to SUCCESS does not clear it, so
            // the two can disagree unless the caller updates both.
            _errorCount = 0;
        }
        #endregion


        //public constants
        #region ERROR_CODES
        public const int SUCCESS = 0;
        /// <summary>
        /// The sensor result codes run without gaps from SUCCESS at 0 up to 34, and each has a
        /// matching case in ErrorToString. They are plain numbers, so a code kept as an int
        /// elsewhere, for example in an ErrorLogEntry, is read through whatever constant currently
        /// holds that value; renumbering a constant changes how previously stored values are
        /// reported.
        /// </summary>
        public const int DATA_SIZE_ERROR = 1;
        /// <summary>
        /// This is a different code and text from WXERR_CHECKSUM_ERROR at 1007, so code that tests
        /// for one of the two checksum codes does not catch the other.
        /// </summary>
        public const int BODY_CRC_ERROR = 2;
        public const int READ_ONLY_ERROR = 3;
        public const int UPGRADE_NOT_STARTED_ERROR = 4;
        public const int SEQUENCE_ORDER_ERROR = 5;
        public const int UPGRADE_SIZE_ERROR = 6;
        public const int UPGRADE_CRC_ERROR = 7;
        public const int UPGRADE_DSP_ONE_PACKET_ERROR = 8;
        public const int UPGRADE_FPAA_UNABLE_TO_PROGRAM = 9;
        public const int UPGRADE_CONFIG_SIZE_ERROR = 10;
        public const int CONFIG_SAVE_ERROR = 11;
        public const int INVALID_DDS_REG_ADDR = 12;
        public const int INVALID_PLL_REG_ADDR = 13;
        public const int PGA_GAIN_ERROR = 14;
        public const int INTERVAL_INDEX_DOESNT_EXIST_ERROR = 15;
        public const int INTERVAL_LANE_DOESNT_EXIST_ERROR = 16;
        public const int INTERVAL_DATA_ACCESS_ERROR = 17;
        public const int CHIRP_VALUE_OUT_OF_RANGE_ERROR = 18;
        public const int INVALID_DATA_PUSH_STATE = 19;
        public const int RTC_SET_ERROR = 20;
        public const int SYS_TIME_STAMP_SYNCH_ERR0R = 21;
        public const int INTERVAL_DATA_ERASE_ERROR = 22;
        /// <summary>
        /// Its text, "Flash Busy, Retry.", is the only one in this table that asks for another
        /// attempt; nothing in this class retries by itself.
        /// </summary>
        public const int FLASH_BUSY_ERROR = 23;
        public const int INVALID_COM_PROTOCOL_STATE = 24;
        public const int TOO_MANY_GROUPS_TO_WRITE_ERROR = 25;
        /// <summary>
        /// Its text calls groups "approaches", the same word used in the text for
        /// INTERVAL_LANE_DOESNT_EXIST_ERROR.
        /// </summary>
        public const int TOO_MANY_LANES_TO_WRITE_ERROR = 26;
        public const int RESULT_MAX_NUM_ANTENNA_ERROR = 27;
        public const int RADAR_CHANNEL_OUT_OF_RANGE = 28;
        public const int SENSOR_INVALID_ID_ERR = 29;
        public const int LANE_CONFIG_AUTO_LANES_WRITE_ERR = 30;
        public const int NUM_LANES_DIFFERENT_ERROR = 31;
        public const int TOO_MANY_SAMP_REQUESTED_ERROR = 32;
        public const int INVALID_BAUD_RATE_ERROR = 33;
        /// <summary>
        /// Its value equals the number of result codes before it (0 through 33 make 34), so it
        /// marks the end of the result band. ErrorToString still gives it its own text, so a value
        /// of 34 is reported by name rather than falling to the default.
        /// </summary>
        public const int RESULT_NUM_RESULTS = 34; //Max Invalid Result 
        #endregion

        //SSMX Errors
        #region SSMX_ERROR_CODES

        /// <summary>
        /// Connection successfully established with SSM sensor
        /// </summary>
        public const int SSMX_CONNECTION_ESTABLISHED    = 400;
        /// <summary>
        /// General failure occurred
        /// </summary>
        public const int SSMX_GENERAL_FAILURE           = 401;

        /// <summary>
        /// Invalid SerSettings Object
        /// </summary>
        public const int SSMX_INVALID_COMM_SETTINGS     = 500;

        /// <summary>
        /// Invalid Entry Point input
        /// </summary>
        public const int SSMX_INVALID_ENTRY_PT_INPUT    = 501;

        /// <summary>
        /// Invalid Entry Point Output
        /// </summary>
        public const int SSMX_INVALID_ENTRY_PT_OUTPUT   = 502;

        /// <summary>
        /// Invalid Message Result
        /// </summary>
        public const int SSMX_INVALID_MESSAGE_RESULT    = 503;

        /// <summary>
        /// Invalid Packet header (likely just out of sync..
        /// or there is no sensor) 
        /// </summary>
        public const int SSMX_INVALID_PACKET_HEADER     = 504;

        /// <summary>
        /// Invalid Packet Payload
        /// </summary>
        public const int SSMX_INVALID_PACKET_PAYLOAD    = 505;

        /// <summary>
        /// Response packet out of sync with Request
        /// No sensor response
        /// </summary>
        public const int SSMX_RESPONSE_OUT_OF_SYNC      = 506;

        /// <summary>
        /// Packet missing Protocol Index
        /// </summary>
        public const int SSMX_PROTOCOL_INDEX_NOT_FOUND  = 566;

        /// <summary>
        /// Packet missing Protocol Type
        /// </summary>
        public const int SSMX_PROTOCOL_TYPE_NOT_FOUND   = 577;

        /// <summary>
        /// Protocol Type & Index misplaced & payload too short
        /// </summary>
        public const int SSMX_PROTOCOL_TYPE_INDEX_MISPLACED_AND_PAYLOAD_TOO_SHORT = 588;
        #endregion

        //WxCommunication Errors
        #region WXCOMM_ERROR_CODES
        //WxCommunication Errors
        /// <summary>
        /// Serial Port Closed
        /// </summary>
        public const int WXERR_SERIALPORT_CLOSED            = 1000;
        /// <summary>
        /// Rx Buffer too small
        /// </summary>
        public const int WXERR_RXBUFFER_TOOSMALL            = 1001;
        /// <summary>
        /// Serial Port Timeout
        /// </summary>
        public const int WXERR_SERIALPORT_TIMEOUT           = 1002;
        /// <summary>
        /// Buffered data overwritten
        /// </summary>
        public const int WXERR_BUFFER_DATA_OVERWRITE        = 1003;
        /// <summary>
        /// No response
        /// </summary>
        public const int WXERR_NO_RESPONSE                  = 1004;
        /// <summary>
        /// Partial Header
        /// </summary>
        public const int WXERR_PARTIAL_HEADER               = 1005;
        /// <summary>
        /// Unexpected Header
        /// </summary>
        public const int WXERR_UNEXPECTED_HEADER            = 1006;
        /// <summary>
        /// Checksum error
        /// </summary>
        public const int WXERR_CHECKSUM_ERROR               = 1007;
        /// <summary>
        /// Partial Payload
        /// </summary>
        public const int WXERR_PARTIAL_PAYLOAD              = 1008;
        /// <summary>
        /// Payload Error
        /// </summary>
        public const int WXERR_PAYLOAD_ERROR                = 1009;
        /// <summary>
        /// Reconnect Failure
        /// </summary>
        public const int WXERR_RECONNECT_FAILURE            = 1010;
        /// <summary>
        /// Rededect Failure
        /// </summary>
        public const int WXERR_REDETECT_FAILURE             = 1011;
        /// <summary>
        /// Upload Failure
        /// </summary>
        public const int WXERR_UPLOAD_FAILURE               = 1012;
        /// <summary>
        /// Command Init Failure
        /// </summary>
        public const int WXERR_COMMAND_INIT_FAILURE         = 1013;
        /// <summary>
        /// Command Not Pushed
        /// </summary>
        public const int WXERR_COMMAND_NOT_PUSHED           = 1014;
        /// <summary>
        /// Failure
        /// </summary>
        public const int WXERR_FAILURE                      = 1015;
        /// <summary>
        /// Invalid
        /// </summary>
        public const int WXERR_INVALID                      = 1016;
        /// <summary>
        /// Protected error
        /// </summary>
        public const int WXERR_PROTECTED_ERROR              = 1017;
        /// <summary>
        /// Network Port Is Closed
        /// </summary>
        public const int WXERR_NETWORKPORT_CLOSED           = 1018;
        /// <summary>
        /// Network Port Is Timed Out
        /// </summary>
        public const int WXERR_NETWORKPORT_TIMEOUT          = 1019;
        /// <summary>
        /// Modem Port Is Closed
        /// </summary>
        public const int WXERR_MODEMPORT_CLOSED             = 1020;
        /// <summary>
        /// Modem Port Is Timed Out
        /// </summary>
        public const int WXERR_MODEMPORT_TIMEOUT            = 1021;
        /// <summary>
        /// Modem Not Found
        /// </summary>
        public const int WXERR_MODEM_NOT_FOUND              = 1022;
        /// <summary>
        /// Modem Port, No Carrier
        /// </summary>
        public const int WXERR_MODEMPORT_NO_CARRIER         = 1023;
        /// <summary>
        /// Modem Port, No Dial Tone
        /// </summary>
        public const int WXERR_MODEMPORT_NO_DIALTONE        = 1024;
        /// <summary>
        /// Modem Port, Unknown Error
        /// </summary>
        public const int WXERR_MODEMPORT_UNKNOWN            = 1025;
        /// <summary>
        /// Modem Port, No Data
        /// </summary>
        public const int WXERR_MODEMPORT_NODATA             = 1026;
        /// <summary>
        /// Network Port Is unavailable or cant be opened
        /// </summary>
        public const int WXERR_NETWORKPORT_ERROR            = 1027;
        /// <summary>
        /// The transport band continues without a gap after 1027, up to 1029. Values 1030 through
        /// 1099 have no constant and no case, so any of them is reported as an undefined code until
        /// a constant and a matching ErrorToString case are both added.
        /// </summary>
        public const int WXERR_SERIALPORT_UNAVAILABLE       = 1028;
        public const int WXERR_MODEMPORT_BUSY               = 1029;
        #endregion

        //Simulation error codes
        #region SIMULATION_ERROR_CODES
        public const int SSX_SIMULATE_REPLAYINVALID         = 1100;
        /// <summary>
        /// The simulation codes occupy 1100 to 1108, above every transport code, and their names
        /// share the SSX_SIMULATE_ prefix rather than SSMX_ or WXERR_.
        /// </summary>
        public const int SSX_SIMULATE_STOREFILE             = 1101;
        public const int SSX_SIMULATE_NOLANES_DEFINED       = 1102;
        public const int SSX_SIMULATE_NORESPONSE            = 1103;
        public const int SSX_SIMULATE_WRONGVERSION          = 1104;
        public const int SSX_SIMULATE_INVALIDFILE           = 1105;
        public const int SSX_SIMULATE_WRONGID               = 1106;
        public const int SSX_SIMULATE_FILECREATION          = 1107;
        public const int SSX_SIMULATE_FILEINUSE             = 1108;
        #endregion

        #region PUBLIC_MEMBERS

        /// <summary>
        /// This function allows the user to set/retrieve
        /// the last error code.
        /// </summary>
        public int LastError
        {
            // The getter returns whatever int was last assigned. The setter accepts any value with
            // no range check, so codes outside the named bands are stored as they are and later
            // read back through LastErrorString as "Undefined Error code.", except 9999, which has
            // its own text.
            get { return _lastErrorCode; }
            set { _lastErrorCode = value; }
        }

        /// <summary>
        /// This function allows the user to retrieve last 
        /// error code in a string format.
        /// </summary>
        public String LastErrorString
        {
            // Computed on each read by passing the current code to ErrorToString, so it always
            // matches LastError with no stale copy. A new instance reads "Success" because the
            // constructor starts the code at SUCCESS.
            get { return ErrorToString(_lastErrorCode); }
        }

        /// <summary>
        /// The caller keeps the total message count here. Like ErrorCount, it is a bare counter
        /// with no bounds: the setter accepts negative values, and nothing in this class relates it
        /// to ErrorCount, for example to work out an error rate.
        /// </summary>
        public int TotalMessages
        {
            get { return _totalMessages; }
            set { _totalMessages = value; }
        }

        /// <summary>
        /// This function allows the user to get or 
        /// set the HID tx/rx error count. 
        /// </summary>
        public int ErrorCount
        {
            // The setter overwrites the count outright, so assigning 0 is how a caller resets it;
            // the getter returns the last value set.
            get { return _errorCount; }
            set { _errorCount = value; }
        }
        #endregion


        /// <summary>
        /// This function takes an error code int value
        /// as an input and returns a user readable string.
        /// </summary>
        /// <param name="error">Error code</param>
        /// <returns>Error code string</returns>
        public String ErrorToString(int error)
        {
            // The starting empty text never reaches the caller. Every case, including default,
            // assigns errorStr before its break, so the result is always a non-empty sentence.
            String errorStr = "";

            // Each case label is a compile-time constant from this class, so two constants sharing
            // a number in different bands would make the switch fail to compile with a duplicate
            // case error, rather than one case silently hiding the other. Lookup is an exact match
            // on the int with no range grouping, so an unknown value inside a known band still
            // reaches default.
            switch (error)
            {
                // A fresh instance, or one reset to SUCCESS, reports "Success", so LastErrorString
                // gives readable text even when no failure has happened.
                case SUCCESS:
                    errorStr = "Success";
                    break;
                case DATA_SIZE_ERROR:
                    errorStr = "Invalid Data Size on Message.";
                    break;
                case BODY_CRC_ERROR:
                    errorStr = "Invalid CRC on Message Body.";
                    break;
                case READ_ONLY_ERROR:
                    errorStr = "Issued Command is Read Only.";
                    break;
                case UPGRADE_NOT_STARTED_ERROR:
                    errorStr = "Failure Starting Upgrade.";
                    break;
                case SEQUENCE_ORDER_ERROR:
                    errorStr = "Invalid Sequence Order.";
                    break;
                case UPGRADE_SIZE_ERROR:
                    errorStr = "Invalid Message Size for Upgrade.";
                    break;
                case UPGRADE_CRC_ERROR :
                    errorStr = "Invalid CRC on Upgrade Request.";
                    break;
                case UPGRADE_DSP_ONE_PACKET_ERROR:
                    errorStr = "Failure Upgrading DSP One Packet.";
                    break;
                case UPGRADE_FPAA_UNABLE_TO_PROGRAM:
                    errorStr = "Failure Upgrading FPAA.";
                    break;
                case UPGRADE_CONFIG_SIZE_ERROR:
                    errorStr = "Invalid Upgrade Config size.";
                    break;
                case CONFIG_SAVE_ERROR:
                    errorStr = "Failure to Save Configuration.";
                    break;
                case INVALID_DDS_REG_ADDR:
                    errorStr = "Invalid DDS Register Address.";
                    break;
                case INVALID_PLL_REG_ADDR:
                    errorStr = "Invalid PLL Register Address.";
                    break;
                case PGA_GAIN_ERROR:
                    errorStr = "PGA Gain Failure.";
                    break;
                case INTERVAL_INDEX_DOESNT_EXIST_ERROR:
                    errorStr = "Interval Index does not exist.";
                    break;
                case INTERVAL_LANE_DOESNT_EXIST_ERROR:
                    errorStr = "Interval Lane/Approach does not exist.";
                    break;
                case INTERVAL_DATA_ACCESS_ERROR:
                    errorStr = "Failue to access the requested interval";
                    break;
                case CHIRP_VALUE_OUT_OF_RANGE_ERROR:
                    errorStr = "Chirp value out of range.";
                    break;
                case INVALID_DATA_PUSH_STATE:
                    errorStr = "Invalid Data Push State";
                    break;
                case RTC_SET_ERROR:
                    errorStr = "RTC Set Error";
                    break;
                case SYS_TIME_STAMP_SYNCH_ERR0R:
                    errorStr = "Timestamp synchronization failure";
                    break;
                case INTERVAL_DATA_ERASE_ERROR:
                    errorStr = "Failure to Erase Interval Data.";
                    break;
                case FLASH_BUSY_ERROR:
                    errorStr = "Flash Busy, Retry.";
                    break;
                case INVALID_COM_PROTOCOL_STATE:
                    errorStr = "Invalid Comm Protocol State.";
                    break;
                case TOO_MANY_GROUPS_TO_WRITE_ERROR:
                    errorStr = "Number of approaches exceeds max.";
                    break;
                case TOO_MANY_LANES_TO_WRITE_ERROR:
                    errorStr = "Number of lanes exceeds max.";
                    break;
                case RESULT_MAX_NUM_ANTENNA_ERROR:
                    errorStr = "Max number of Antennas error.";
                    break;
                case RADAR_CHANNEL_OUT_OF_RANGE:
                    errorStr = "Radar Channel out of range error.";
                    break;
                case SENSOR_INVALID_ID_ERR:
                    errorStr = "Invalid Sensor ID";
                    break;
                case LANE_CONFIG_AUTO_LANES_WRITE_ERR:
                    errorStr = "Auto Config Lane write error.";
                    break;
                case NUM_LANES_DIFFERENT_ERROR:
                    errorStr = "Number of lanes mismatch.";
                    break;
                case TOO_MANY_SAMP_REQUESTED_ERROR:
                    errorStr = "Request exceeded max samples.";
                    break;
                case INVALID_BAUD_RATE_ERROR:
                    errorStr = "Invalid baud rate.";
                    break;
                // Reaching this case means the value equals the band's end marker, not one of the
                // 34 real result codes below it.
                case RESULT_NUM_RESULTS:
                    errorStr = "Max Error Result returned.";
                    break;
                //SSMX Errors
                #region SSMX_ERROR_CODES
                case SSMX_CONNECTION_ESTABLISHED:
                    // 400 is a success status, not a failure, yet it shares this table. Its text
                    // is wrapped in asterisks so it stands out in a log from the "SSMX ERROR:"
                    // lines of 401 through 506.
                    errorStr = "***SSMX CONNECTION ESTABLISHED***";
                    break;
                case SSMX_GENERAL_FAILURE:
                    errorStr = "SSMX ERROR: General Failure";
                    break;
                case SSMX_INVALID_COMM_SETTINGS:
                    errorStr = "SSMX ERROR: Invalid SerSettings Object";
                    break;
                case SSMX_INVALID_ENTRY_PT_INPUT:
                    errorStr = "SSMX ERROR: Invalid Entry Point input";
                    break;
                case SSMX_INVALID_ENTRY_PT_OUTPUT:
                    errorStr = "SSMX ERROR: Invalid Entry Point output";
                    break;
                case SSMX_INVALID_MESSAGE_RESULT:
                    errorStr = "SSMX ERROR: Invalid Message Result";
                    break;
                case SSMX_INVALID_PACKET_HEADER:
                    errorStr = "SSMX ERROR: Invalid Packet Header";
                    break;
                case SSMX_INVALID_PACKET_PAYLOAD:
                    errorStr = "SSMX ERROR: Invalid Packet Payload";
                    break;
                case SSMX_RESPONSE_OUT_OF_SYNC:
                    errorStr = "SSMX ERROR: Response packet out of sync with Request";
                    break;
                // Codes 566, 577 and 588 return text without the "SSMX ERROR:" prefix used from
                // 401 to 506, so filtering log text on that prefix misses them; filter on the
                // numbers instead.
                case SSMX_PROTOCOL_INDEX_NOT_FOUND:
                    errorStr = "Packet missing Protocol Index";
                    break;
                case SSMX_PROTOCOL_TYPE_NOT_FOUND:
                    errorStr = "Packet missing Protocol Type";
                    break;
                case SSMX_PROTOCOL_TYPE_INDEX_MISPLACED_AND_PAYLOAD_TOO_SHORT:
                    errorStr = "Protocol Type & Index misplaced & payload too short.";
                    break;
                #endregion
                //WxCommunication Errors
                #region WXCOMM_ERROR_CODES
                case WXERR_SERIALPORT_CLOSED:
                    // Every transport case from 1000 to 1029 has a text starting with "WXERROR: ",
                    // so a log line can be tied to the transport band by its prefix alone.
                    errorStr = "WXERROR: Serial Port Closed";
                    break;
                case WXERR_RXBUFFER_TOOSMALL:
                    errorStr = "WXERROR: Rx Buffer too small";
                    break;
                case WXERR_SERIALPORT_TIMEOUT:
                    errorStr = "WXERROR: Serial Port Timeout";
                    break;
                case WXERR_BUFFER_DATA_OVERWRITE:
                    errorStr = "WXERROR: Buffered data overwritten";
                    break;
                case WXERR_NO_RESPONSE:
                    errorStr = "WXERROR: No response";
                    break;
                case WXERR_PARTIAL_HEADER:
                    errorStr = "WXERROR: Partial Header";
                    break;
                case WXERR_UNEXPECTED_HEADER:
                    errorStr = "WXERROR: Unexpected Header";
                    break;
                case WXERR_CHECKSUM_ERROR:
                    errorStr = "WXERROR: Checksum error";
                    break;
                case WXERR_PARTIAL_PAYLOAD:
                    errorStr = "WXERROR: Partial Payload";
                    break;
                case WXERR_PAYLOAD_ERROR:
                    errorStr = "WXERROR: Payload Error";
                    break;
                case WXERR_RECONNECT_FAILURE:
                    errorStr = "WXERROR: Reconnect Failure";
                    break;
                case WXERR_REDETECT_FAILURE:
                    errorStr = "WXERROR: Rededect Failure";
                    break;
                case WXERR_UPLOAD_FAILURE:
                    errorStr = "WXERROR: Upload Failure";
                    break;
                case WXERR_COMMAND_INIT_FAILURE:
                    errorStr = "WXERROR: Command Init Failure";
                    break;
                case WXERR_COMMAND_NOT_PUSHED:
                    errorStr = "WXERROR: Command Not Pushed";
                    break;
                case WXERR_FAILURE:
                    errorStr = "WXERROR: Failure";
                    break;
                case WXERR_INVALID:
                    // These two texts widen their short names to "command or operation", so,
                    // unlike most neighbouring codes, the message names no port or modem.
                    errorStr = "WXERROR: Invalid command or operation";
                    break;
                case WXERR_PROTECTED_ERROR:
                    errorStr = "WXERROR: Protected command or operation";
                    break;
                case WXERR_NETWORKPORT_CLOSED:
                    errorStr = "WXERROR: Network port is closed";
                    break;
                case WXERR_NETWORKPORT_TIMEOUT:
                    errorStr = "WXERROR: Network port timeout";
                    break;
                case WXERR_MODEMPORT_CLOSED:
                    errorStr = "WXERROR: Modem port is closed";
                    break;
                case WXERR_MODEMPORT_TIMEOUT:
                    errorStr = "WXERROR: Modem port timeout";
                    break;
                case WXERR_MODEM_NOT_FOUND:
                    errorStr = "WXERROR: Modem not found";
                    break;
                case WXERR_MODEMPORT_NO_CARRIER:
                    errorStr = "WXERROR: Modem, No Carrier";
                    break;
                case WXERR_MODEMPORT_NO_DIALTONE:
                    errorStr = "WXERROR: Modem, No Dial Tone";
                    break;
                case WXERR_MODEMPORT_UNKNOWN:
                    errorStr = "WXERROR: Modem, Unknown Error";
                    break;
                case WXERR_MODEMPORT_NODATA:
                    errorStr = "WXERROR: Modem, No Data";
                    break;
                case WXERR_NETWORKPORT_ERROR:
                    errorStr = "WXERROR: Network port error";
                    break;
                case WXERR_SERIALPORT_UNAVAILABLE:
                    errorStr = "WXERROR: Serial Port Unavailable";
                    break;
                case WXERR_MODEMPORT_BUSY:
                    errorStr = "WXERROR: Modem, Busy";
                    break;
                #endregion
                // Simulation texts carry no prefix and are worded as messages for the end user.
                // Some tell the user what to do next, such as selecting another file or making the
                // directory writable.
                case SSX_SIMULATE_REPLAYINVALID:
                    errorStr = "Replay not available in simulation mode";
                    break;

                case SSX_SIMULATE_STOREFILE:
                    errorStr = "Failed to save simulation data to file";
                    break;
                case SSX_SIMULATE_NOLANES_DEFINED:
                    errorStr = "There are no defined lanes";
                    break;
                case SSX_SIMULATE_WRONGVERSION:
                    errorStr = "Selected Simulation file is not supported. Select/Create new simulation file.";
                    break;
                case SSX_SIMULATE_INVALIDFILE:
                    errorStr = "Not a valid simulation file";
                    break;
                case SSX_SIMULATE_WRONGID:
                    errorStr = "Trying to connect with incorrect sensor subnet or id";
                    break;
                case SSX_SIMULATE_FILECREATION:
                    errorStr = "Unable to create simulation file. Make sure directory is writable";
                    break;
                case SSX_SIMULATE_FILEINUSE:
                    errorStr = "Simulation file being used by another process.";
                    break;
                // This bare literal has no named constant in the class, so callers must pass 9999
                // itself. It lies above every numbered band.
                case 9999:
                    errorStr = "No Response from Sensor";
                    break;
                // Any int without a case lands here, including negatives and gaps such as 35 to
                // 399, 402 to 499, 507 to 565, 589 to 999 and 1030 to 1099. The method returns
                // this fixed text and never throws.
                default:
                    errorStr = "Undefined Error code.";
                    break;
            }
            // There is a single exit point: errorStr is returned once after the switch, so a new
            // case only needs an assignment and a break.
            return errorStr;
        }

        #region PRIVATE_MEMBERS

        /// <summary>
        /// These three fields are the whole mutable state of an instance. ErrorToString ignores
        /// them, so translating a code does not disturb the stored code or the tallies.
        /// </summary>
        int _lastErrorCode;
        /// <summary>
        /// No method in this class reads this field or the next one except through their own
        /// getters.
        /// </summary>
        int _totalMessages;
        int _errorCount;
        #endregion
    }
}
