using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace SSMXProtocol
{
    public class Uart
    {
        public Uart() { }
        /// <summary>
        /// The setter stores any int, including zero or negative values.
        /// </summary>
        private int _responseDelay = 10;
        public int ResponseDelay
        {
            get { return this._responseDelay; }
            set { this._responseDelay = value; }
        }

        private BaudNum _baudRate = BaudNum.BAUD_9K6;
        public BaudNum BaudRate
        {
            get { return this._baudRate; }
            set { this._baudRate = value; }
        }
    }

    public class SensorSettings
	{
        /// <summary>
        /// Starts at 0, so NumDownSamps gives 23 until RFChannel is set.
        /// </summary>
        private int _rfChannel = 0;

        // if the data replay hook is set in the registry
        private bool _replayInstalled = false;

        // current data source, live or replay
        private DataSource _dataSource;
		
		// the sensor's communications ports
		private Uart[] _ports = null;

        private const int numUarts = 2;

        /// <summary>
        /// Allocates both ports and a zero-filled 16 x 80 threshold grid, so Port and Thresholds
        /// are not null unless a setter replaces them.
        /// </summary>
        public SensorSettings()
        {
            // numUarts fixes the length here only; the Port setter can install an array of any
            // length or null.
            this._ports = new Uart[numUarts];
            for (int portIndex = 0; portIndex < numUarts; portIndex++)
            {
                this._ports[portIndex] = new Uart();
            }

            // Jagged array: each beam row is allocated separately, and the Thresholds setter may
            // supply rows of other lengths.
            this._thresholds = new int[numBeams][];
            for (int beam = 0; beam < numBeams; beam++)
            {
                this._thresholds[beam] = new int[numRangeBins];
            }

            // Cleared here because the grid just allocated holds only zeros, not values received.
            this._thresholdsReceived = false;
        }
		
		private string _description = "Unknown";

		public string Description
		{
			get { return this._description; }
			set { this._description = value; }
		}

		private string _approach = "Unknown";
		public string Approach
		{
			get { return this._approach; }
			set { this._approach = value; }
		}

        // this sensor's location
		private string _location = "Unknown";

		public string Location
		{
			get { return this._location; }
			set { this._location = value; }
		}

        // orientation of sensor
        private int _orientation = 0;

		public int Orientation
		{
			get { return this._orientation; }
			set { this._orientation = value; }
		}

		// get and set 
		public int RFChannel
		{
			get { return this._rfChannel; }
            set { this._rfChannel = value; }
		}
        
		/// <summary>
		/// Derived from RFChannel: channels 0 to 7 map to fixed counts, for example RFChannel 6
		/// gives 31. Any other channel, including a negative one, falls back to the channel 0 value
		/// of 23.
		/// </summary>
		public int NumDownSamps
		{
			get
			{
				switch(this.RFChannel)
				{
					case 0:
						return 23;
					case 1:
						return 25;
					case 2:
						return 22;
					case 3:
						return 21;
					case 4:
						return 27;
					case 5:
						return 19;
					case 6:
						return 31;
					case 7:
						return 15;
					default:
						return 23;
				}			
			}
           
		}


		// this sensor's washout time
		private int _washoutTime = 15;
		
	    public int WashoutTime
		{
			get { return this._washoutTime; }
			set { this._washoutTime = value; }
		}


		
		// the sensor's communications ports
		public Uart[] Port
		{
			// Returns the array itself, so writing a slot changes this instance's ports.
			get { return this._ports; }
			set { this._ports = value; }
		}

		// this sensor's mounting height (sensor zero)
		private double _sensorHeight = 20;

		public double Height
		{
			get { return this._sensorHeight; }
			set { this._sensorHeight = value; }
		}
		

		private const int numBeams = 16;
		private const int numRangeBins = 80;

		private double _minChannelWidth = 0.2;
		public double MinChannelWidth
		{
			get { return this._minChannelWidth; }
			set { this._minChannelWidth = value; }
		}
		private double _minPulseWidth = 0.2;
		public double MinPulseWidth
		{
			get { return this._minPulseWidth; }
			set { this._minPulseWidth = value; }
		}

		public DataSource Source
		{
			get { return this._dataSource; }
            set { this._dataSource = value; }
		}
		
		// set and get which port the data is to be pushed out
		private PushCfg _dataPort = PushCfg.uart_1;
		public PushCfg DataPush
		{
			get { return this._dataPort; }
			set { this._dataPort = value; }
		}

        /// <summary>
        /// True only when CurrentPort is 0 or 1 and DataPush names that uart or both_on. For
        /// example, CurrentPort 1 with uart_0 gives false. Any CurrentPort other than 0 or 1 always
        /// gives false.
        /// </summary>
        public bool DataPort
        {
            get
            {
                // return non-zero if valid
                if (( CurrentPort == 0 && (DataPush == PushCfg.uart_0|| DataPush == PushCfg.both_on) )||
                    ( CurrentPort == 1 && (DataPush == PushCfg.uart_1|| DataPush == PushCfg.both_on) ) )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }
		
        // set if the sensor uses the snow detection algorithms
		private bool _snowAlgorithms = false;
		public bool SnowAlgorithms
		{
			get { return this._snowAlgorithms; }
			set { this._snowAlgorithms = value; }
		}

        // set if sensor is to detect blindness
		private bool _blindSensorCheck = false;
		public bool BlindSensor
		{
			get { return this._blindSensorCheck; }
			set { this._blindSensorCheck = value; }
		}

        // set if sensor is to notify user if it might be blind
        private bool _possiblyBlindCheck = false;
        public bool PossiblyBlindCheck
        {
            get { return this._possiblyBlindCheck; }
            set { this._possiblyBlindCheck = value; }
        }

        // set if sensor uses the adaptive filtering algorithms
        private bool _adaptiveFilter = false;
        public bool AdaptiveFilter
        {
            get { return this._adaptiveFilter; }
            set { this._adaptiveFilter = value; }
        }

        // if the data replay hook is set in the registry
        public bool ReplayInstalled
        {
            get { return this._replayInstalled; }
            set { this._replayInstalled = value; }
        }

        // if thresholds been received from sensor
        private bool _thresholdsReceived = false;
        public bool ThresholdsReceived
        {
            get { return this._thresholdsReceived; }
            set { this._thresholdsReceived = value; }
        }

        // set to inhibit extending detection when more then one call is holding
        private bool _queueForming = true;

        public bool QueueForming
        {
            get { return this._queueForming; }
            set { this._queueForming = value; }
        }

        // set to enable constrained tracks, can't fit into queue -> can turn off
        private bool _useContstrainedTracks = true;
        public bool UseConstrainedTracks
        {
            get { return this._useContstrainedTracks; }
            set { this._useContstrainedTracks = value; }
        }

        // time between updates on stream mode
        private int _presenceUpdateTime = 100; // normally set to 100 for presence

        public int PresenceUpdateTime
        {
            get { return this._presenceUpdateTime; }
            set { this._presenceUpdateTime = value; }
        }

        // units of measurement for data
        private MeasurementUnits _measurementUnits;

        public MeasurementUnits Units
        {           
            get { return this._measurementUnits; }
            set { this._measurementUnits = value; }
        }

        // port that is to be getting data from the log ReplayX
        private int _curPortID = 0;
        public int CurrentPort
        {
            get
            {
                return this._curPortID;
            }
            set
            {
                this._curPortID = value;
            }
        }

        int[][] _thresholds; // stores the threshold values
        /// <summary>
        /// Returns the live grid, so callers that write into it change this instance's thresholds.
        /// </summary>
        public int[][] Thresholds
        {
            get { return this._thresholds; }
            set { this._thresholds = value; }
        }

        private int _globalThresholds;
        public int GlobalThresholds
        {
            get { return this._globalThresholds; }
            set { this._globalThresholds = value; }
        }

        private bool _channelInactiveFailsafe = false;
        public bool ChannelInactiveFailsafe
        {
            get { return this._channelInactiveFailsafe; }
            set { this._channelInactiveFailsafe = value; }
        }

        private int _channelInactiveTime = 120;
        public int ChannelInactiveTime
        {
            get { return this._channelInactiveTime; }
            set { this._channelInactiveTime = value; }
        }

        private double _minDetectionInactiveTime = 1;
        public double MinDetectionInactiveTime
        {
            get { return this._minDetectionInactiveTime; }
            set { this._minDetectionInactiveTime = value; }
        }

        /// <summary>
        /// Evaluates to 357.
        /// </summary>
        private int _trackHoldTime = 423 - 66; //423 is max hold and vote, 66 is the default vote max;
        public int TrackHoldTime
        {
            get { return this._trackHoldTime; }
            set { this._trackHoldTime = value; }
        }

        private bool _stopbarNewTrack = false;
        public bool NewTrackStopBar
        {
            get { return this._stopbarNewTrack; }
            set { this._stopbarNewTrack = value; }
        }

        /// <summary>
        /// No initializer, so this holds the enum's zero value, unlike _dataPort, which starts at
        /// uart_1.
        /// </summary>
        private PushCfg _diagnosticPush;
        public PushCfg DiagnosticPush
        {
            get { return this._diagnosticPush; }
            set { this._diagnosticPush = value; }
        }

    }
}
