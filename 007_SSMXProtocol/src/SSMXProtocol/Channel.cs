using System;
using System.Linq;

namespace SSMXProtocol
{
    /// <summary>
    /// The Channel class is part of the LaneConfig setting. 
    /// The LaneConfig is stored in non-volatile memory and
    /// tells the sensor which inputs should be used for detection
    /// and how that info should be used to detect vehicles and bikes.
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// The channel has 6 possible states
        /// </summary>
        public enum ChannelState
        {
            /// <summary>
            /// Only six distinct values exist. 0-2 are the DISABLED_ states and 3-5 the ENABLED_
            /// ones, each ENABLED_ value being its DISABLED_ partner plus 3. Every later name is an
            /// alias of one of them.
            /// </summary>
            DISABLED_NORMAL = 0,
            DISABLED_COUNTING,
            DISABLED_PULSED,
            ENABLED_NORMAL,
            ENABLED_COUNTING,
            ENABLED_PULSED,
            /// <summary>
            /// Aliases compare equal to their target, so ToString may print any name of a value,
            /// and a switch cannot list two names of the same value as separate cases.
            /// </summary>
            DISABLED = DISABLED_NORMAL,
            DISABLED_UNAVAILABLE = DISABLED_NORMAL,
            // callers name the six states otherwise: (without, with) zones mapped x (normal, counting, pulsed)
            CS_NORMAL = DISABLED_NORMAL,
            CS_NORMAL_USED = ENABLED_NORMAL,
            CS_COUNTING = DISABLED_COUNTING,
            CS_PULSED_COUNTING = ENABLED_COUNTING,
            CS_PULSED = DISABLED_PULSED,
            CS_PULSED_USED = ENABLED_PULSED,
            NC_FREE = DISABLED_NORMAL,
            NC_LOCKED = ENABLED_NORMAL,
            COUNT = DISABLED_COUNTING,
            COUNT_XTENDED = ENABLED_COUNTING,
            NC_PULSE = DISABLED_PULSED,
            NC_XTENDED = ENABLED_PULSED,
            INACTIVE_INVERSION = DISABLED_NORMAL,
            ACTIVE_INVERSION = ENABLED_NORMAL,
            INACTIVE_PRESENCE = DISABLED_COUNTING,
            ACTIVE_PRESENCE = ENABLED_COUNTING,
            INACTIVE_OCCUPANCY = DISABLED_PULSED,
            ACTIVE_OCCUPANCY = ENABLED_PULSED,
            Nonpermissive = DISABLED_NORMAL,
            PedOnly_Unlocked = ENABLED_NORMAL,
            Permissive = DISABLED_COUNTING,
            PedOnly_Locked = ENABLED_COUNTING,
            Pulsed = DISABLED_PULSED,
            Pulsed_Interupt = ENABLED_PULSED,
            Detector = DISABLED_NORMAL,
            DetectorLock = ENABLED_NORMAL,
            Call = DISABLED_COUNTING,
            CallLock = ENABLED_COUNTING,
            Preempt = DISABLED_PULSED,
            PreemptLock = ENABLED_PULSED,
            offOff = DISABLED_NORMAL,
            onOff = ENABLED_NORMAL,
            offWarnLegalOff = DISABLED_COUNTING,
            onWarnLegalOff = ENABLED_COUNTING,
            offWarnLegalBlink = DISABLED_PULSED,
            onWarnLegalBlink = ENABLED_PULSED,
            normal = DISABLED_NORMAL,
            normalDetectInput = ENABLED_NORMAL,
            combinational = DISABLED_COUNTING,
            combinationalDetectInput = ENABLED_COUNTING,
            pulsed = DISABLED_PULSED,
            pulsedDetectInput = ENABLED_PULSED,
            NotConfigured = DISABLED_NORMAL,
            NotPresent = ENABLED_NORMAL,
            Universal = DISABLED_COUNTING,
            AlwaysOn = ENABLED_COUNTING,
            Paging = DISABLED_PULSED,
            EndPoint = ENABLED_PULSED,
            /// <summary>
            /// These aliases map only to ENABLED_ values, so reading MappedZones with no zone set
            /// turns them into the DISABLED_ partner of the same value.
            /// </summary>
            NoCountSetup = ENABLED_NORMAL,
            CountSetup = ENABLED_COUNTING,
            ManualNoCountSetup = ENABLED_PULSED,
            ON = ENABLED_NORMAL,
            OFF_PRESENCE = ENABLED_COUNTING,
            OFF_LANE_TRACKING = ENABLED_PULSED,
            TwoSensor = ENABLED_NORMAL,
            ShiftedLoop = ENABLED_COUNTING,
            SixtyFourth = ENABLED_PULSED
        };

        /// <summary>
        /// Matches the constructor's MinSpeed/MaxSpeed default, so a new channel starts with both
        /// speed checks off.
        /// </summary>
        public const float speedOff = -1.0f;

        /// <summary>
        /// Starts with 16 unmapped zones. _state defaults to 0 (DISABLED_NORMAL) and the other
        /// numeric fields to 0.
        /// </summary>
        public Channel()
        {
            _mappedZones = new bool[16];
            _inverted = false;
            _minSpeed = -1.0f;
            _maxSpeed = -1.0f;
        }

        /// <summary>
        /// Property returns the state of the channel.
        /// This dictates if the channel should be used
        /// for detection and how. This does not include
        /// inverted option or speed option.
        /// </summary>
        public ChannelState State
        {
            get { return _state;  }
            // No zone sync here. An ENABLED_ or DISABLED_ value that disagrees with the zone
            // mapping is changed on the next MappedZones get or set.
            set { _state = value; }
        }
                
        /// <summary>
        /// Property returns the Channel ID from 0-15
        /// </summary>
        public int ID
        {
            get { return _id; }
            // No range check; 0-15 is not enforced.
            set { _id = value; }
        }

        /// <summary>
        /// Property returns the delay this channel should
        /// use when reporting detections. Value is in seconds
        /// </summary>
        public float Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// Property returns the time in seconds the detection
        /// should be extended.
        /// </summary>
        public float  Extend
        {
            get { return _extend; }
            set { _extend = value; }
        }

        /// <summary>
        /// Channel phase from 0-31
        /// </summary>
        public int Phase
        {
            get { return _phase; }
            // Not checked against 0-31.
            set { _phase = value; }
        }

        /// <summary>
        /// Each channel is mapped to one detector input.
        /// This property returns the mapped input number. 
        /// </summary>
        public int DetectorInput
        {
            get { return _detectorInput; }
            set { _detectorInput = value; }
        }

        /// <summary>
        /// The sensor has N number of logic blocks.
        /// Each Channel is assigned to one of these logic blocks.
        /// The channel will send logic block detections to the main timing
        /// application for use in calling phase and such.
        /// This property returns the Channel logic number from 0-3.
        /// 
        /// </summary>
        public int Logic
        {
            get { return _logic; }
            // Not checked against 0-3.
            set { _logic = value; }
        }

        /// <summary>
        /// This property returns whether the detector input
        /// this channel is mapped to should be inverted. True=Inverted.
        /// An inactive input becomes active and visa versa.
        /// 
        /// </summary>
        public bool Inverted
        {
            get { return _inverted; }
            set { _inverted = value; }
        }

        /// <summary>
        /// Speed requirement in miles per hour.
        /// This property returns the Speed (miles per hour) a 
        /// moving object must be traveling to be a valid
        /// object. To turn this feature off this value should
        /// be set to -1.0f.
        /// 
        /// </summary>
        public float MinSpeed
        {
            get { return _minSpeed; }
            set { _minSpeed = value; }
        }

        /// <summary>
        /// Speed requirement in miles per hour.
        /// This property returns the Speed (miles per hour) a 
        /// moving object can't be traveling over to still be a valid
        /// object. If the detected speed is too high the object is considered
        /// a fast lane change instead of a valid vehicle in a lane.
        /// To turn this feature off this value should
        /// be set to -1.0f.
        /// </summary>
        public float MaxSpeed
        {
            get { return _maxSpeed; }
            set { _maxSpeed = value; }
        }
        
        /// <summary>
        /// The SSX sensor is capable of reporting detections
        /// as seen on different detection planes (zones)
        /// This property sets/returns, an array of bool values,
        /// inidicating which detection zones the channel should
        /// be mapped to. 
        /// </summary>
        public bool[] MappedZones
        {
            // Reading this property also rewrites _state. Any mapped zone moves a DISABLED_ state
            // to its ENABLED_ partner, and no mapped zone moves it back.
            get
            {
                bool somethingMapped = false;

                for (int count = 0; count < _mappedZones.Length; count++)
                {
                    if (_mappedZones[count])
                    {
                        somethingMapped = true;
                        // After the first true zone the state is already ENABLED_, so later
                        // matches fall to default and leave it alone.
                        switch (_state)
                        {
                            case ChannelState.DISABLED_NORMAL:
                                _state = ChannelState.ENABLED_NORMAL;
                                break;
                            case ChannelState.DISABLED_COUNTING:
                                _state = ChannelState.ENABLED_COUNTING;
                                break;
                            case ChannelState.DISABLED_PULSED:
                                _state = ChannelState.ENABLED_PULSED;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // For example, all 16 zones false with ENABLED_COUNTING gives DISABLED_COUNTING.
                if (!somethingMapped)
                {
                    switch (_state)
                    {
                        case ChannelState.ENABLED_NORMAL:
                            _state = ChannelState.DISABLED_NORMAL;
                            break;
                        case ChannelState.ENABLED_COUNTING:
                            _state = ChannelState.DISABLED_COUNTING;
                            break;
                        case ChannelState.ENABLED_PULSED:
                            _state = ChannelState.DISABLED_PULSED;
                            break;
                        default:
                            break;
                    }
                }

                // Returns the live array, not a copy. Editing it changes the zones without
                // touching _state until the property is next read or set.
                return _mappedZones;
            }
            set 
            { 
                bool somethingMapped = false;

                // Keeps the caller's array by reference and accepts any length. A null value
                // throws at the Length check below, after _mappedZones was already replaced.
                _mappedZones = value;

                for (int count = 0; count < _mappedZones.Length; count++)
                {
                    if (_mappedZones[count])
                    {
                        somethingMapped = true;
                        switch (_state)
                        {
                            case ChannelState.DISABLED_NORMAL:
                                _state = ChannelState.ENABLED_NORMAL;
                                break;
                            case ChannelState.DISABLED_COUNTING:
                                _state = ChannelState.ENABLED_COUNTING;
                                break;
                            case ChannelState.DISABLED_PULSED:
                                _state = ChannelState.ENABLED_PULSED;
                                break;
                            default:
                                break;
                        }
                    }
                }

                if (!somethingMapped)
                {
                    switch (_state)
                    {
                        case ChannelState.ENABLED_NORMAL:
                            _state = ChannelState.DISABLED_NORMAL;
                            break;
                        case ChannelState.ENABLED_COUNTING:
                            _state = ChannelState.DISABLED_COUNTING;
                            break;
                        case ChannelState.ENABLED_PULSED:
                            _state = ChannelState.DISABLED_PULSED;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current count of how many zones this
        /// channel is mapped to detect.
        /// </summary>
        public int MappedZoneCount
        {
            get
            {
                // Counts true entries only and does not adjust _state as MappedZones does.
                int count = 0;

                for (int zoneCount = 0; zoneCount < _mappedZones.Length; zoneCount++)
                {
                    if (_mappedZones[zoneCount])
                    { count++; }
                }
                return count;
            }
        }

        /// <summary>
        /// This method will compare all of the properties 
        /// in this class to a comparison class and return 
        /// a bool value indicating whether they are the same
        /// or not.
        /// </summary>
        /// <param name="compare">Comparison class</param>
        /// <returns>bool True=Same, False=No Match</returns>
        public bool CompareTo(Channel compare)
        {
            // Reads _state directly, without the zone-based adjustment. Floats are compared
            // exactly, so NaN never matches, and a null compare throws.
            if(_id != compare._id ||
                _delay != compare._delay ||
                _extend != compare._extend ||
                _state != compare._state ||
                _phase != compare._phase ||
                _detectorInput != compare._detectorInput ||
                _logic != compare._logic ||
                _inverted != compare._inverted ||
                _maxSpeed != compare._maxSpeed ||
                _minSpeed != compare._minSpeed)
            {
                return false;
            }

            // Arrays of different length never match, even if the extra entries are all false.
            if (_mappedZones.Length != compare._mappedZones.Length)
            {
                return false;
            }

            for (int i = 0; i < _mappedZones.Length; i++)
            {
                if (_mappedZones[i] != compare._mappedZones[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method will create a new instance of a
        /// channel and copy all of the values from this
        /// channel and return the new channel.
        /// </summary>
        /// <returns></returns>
        public Channel Copy()
        {
            Channel copy = new Channel();

            copy.ID = _id;
            copy.Delay = _delay;
            copy.Extend = _extend;
            // State must be set before MappedZones so the setter then derives the enabled/disabled
            // half from the copied zones. In the reverse order, State would overwrite it.
            copy.State = _state;
            copy.Phase = _phase;
            copy.DetectorInput = _detectorInput;
            copy.Logic = _logic;
            copy.Inverted = _inverted;
            copy.MinSpeed = _minSpeed;
            copy.MaxSpeed = _maxSpeed;

            // A fresh array is needed, so the copy and source do not share zones through the
            // by-reference setter.
            bool[] zones = new bool[_mappedZones.Length];

            for(int i=0; i< _mappedZones.Length; i++)
            {
                zones[i] = _mappedZones[i];
            }
            copy.MappedZones = zones;

            return copy;
        }

        int _id;
        bool[] _mappedZones;
        ChannelState _state;
        float _delay;
        float _extend;
        int _logic;
        int _phase;
        int _detectorInput;
        bool _inverted;
        float _minSpeed;
        float _maxSpeed;
    };
}
