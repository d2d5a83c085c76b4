using System;

namespace SSMXProtocol
{
    /// <summary>
    /// Turns a firmware release date into feature flags. Every property compares _sensorVersion
    /// with the date constants below, so firmware is identified by its date, not a version number.
    /// Comparisons are inclusive: firmware dated exactly on a constant has that feature.
    /// </summary>
    public class SensorSupport
    {
        /// <summary>
        /// _railSensor starts false. RailLongExtendDelay stays false, and the non-rail features
        /// depend only on the date, until RailSensor is set.
        /// </summary>
        public SensorSupport(DateTime sensorVersion)
        {
            this._sensorVersion = sensorVersion;
            this._railSensor = false;
        }
        
        private DateTime _sensorVersion;
        /// <summary>
        /// Nothing is cached; each property recomputes from the current fields, so a later set
        /// changes all results.
        /// </summary>
        public DateTime VersionInfo
        {
            set { _sensorVersion = value; }
        }
        
        private bool _railSensor;
        public bool RailSensor
        {
            set { _railSensor = value; }
        }

        // feature methods ////////////////////////////////
#region sensor firmware dates

        // all check the releasedate of the firmware to determine if a 
        // feature is supported or not
        // .9b release date
        public static readonly DateTime v230 = new DateTime(2019, 6, 25);

        // .8 manual: 
        public static readonly DateTime v220Alpha4 = new DateTime(2018, 2, 24);

        // .8 release date
        public static readonly DateTime v220Alpha3 = new DateTime(2017, 8, 18);

        // .8 alpha release date
        public static readonly DateTime v220Alpha = new DateTime(2017, 7, 25);

        // .1.1 alpha release date
        public static readonly DateTime v211Alpha = new DateTime(2017, 1, 30);

        // .0.2 train/trackwork snow release date
        public static readonly DateTime v202Rail = new DateTime(2015, 12, 9);
        /// <summary>
        /// Upper bound of the windowed features. v210Release falls inside the window from v145 to
        /// this date. The constants are independent statics, so their declaration order, which is
        /// not chronological, does not matter.
        /// </summary>
        public static readonly DateTime v202Rail2 = new DateTime(2016, 7, 15);

        // .1.0 release date
        public static readonly DateTime v210Release = new DateTime(2016, 2, 11);

        // .0.1 release date
        public static readonly DateTime v201 = new DateTime(2015, 8, 13);

        // .0.1b release date
        public static readonly DateTime v201b = new DateTime(2015, 8, 10);

        // .0.0 release date
        public static readonly DateTime v200Release = new DateTime(2015, 1, 20);

        // .0.0 beta release date
        public static readonly DateTime v200 = new DateTime(2014, 12, 24);

        // .4.5 release date
        public static readonly DateTime v145 = new DateTime(2014, 6, 5);

        // .4.6 release date
        public static readonly DateTime v146 = new DateTime(2014, 9, 29);

        // .4.2 release date
        public static readonly DateTime v142 = new DateTime(2014, 1, 10);

        // .4.0 release date
        public static readonly DateTime v140 = new DateTime(2013, 10, 29);

        // .2.0 release date 
        public static readonly DateTime v120 = new DateTime(2011, 4, 11);

        // .1.0 release date
		public static readonly DateTime v110 = new DateTime(2010, 9, 8);	
#endregion

        // 2.2.0 feature: sub auto sensitivity feature 1 and 2 x-bar feature
        public bool SnowAlgorithms
        {
            get
            {
                // DateTime comparison includes time of day. A version with a time after midnight
                // on a constant's date still compares as on or after it.
                return (this._sensorVersion >= SensorSupport.v140);
            }
        }

        // 2.2.1 Uart->History Data Type
        public bool HistMode
        {
            get
            {

                return (this._sensorVersion >= SensorSupport.v142);
            }
        }

        // 2.2.0 feature
        public bool BlindSensor
        {
            get { return _sensorVersion >= v140; }
        }

        // 2.x.x feature
        public bool PossiblyBlindCheck
        {
            // Rail sensors never report this, whatever their date.
            get { return _sensorVersion >= v211Alpha && !_railSensor; }
        }

        // 2.2.0 feature
        public bool ZoneDelayExtend
        {
            get { return _sensorVersion >= v140; }
        }

        // 2.2.0 feature
        public bool InvertedChannel
        {
            get { return _sensorVersion >= v140; }
        }

        // 2.1.0 feature
        public bool ChannelDetectorLogic
        {
            get { return _sensorVersion >= v110; }
        }


        // 2.2.0 compressed firmware for higher bandwidth
        public bool CompressedFirmware
        {
            get { return _sensorVersion >= v120; }
        }

        // 2.2.0 24/06/13 For 2.2.0, histogram max range feature
        public bool HistMaxRange80
        {
            get { return _sensorVersion >= v140; }
        }

        // 2.1.0 10/01/10 For 2.1.0, move sensor height boundary for .1 precision
        public bool SensorHeight10Dot6
        {
            get { return _sensorVersion >= v110; }
        }

        // 2.2.0 23/07/13 One versus two configuration messages supported
        public bool OneConfigMsg
        {
            get { return _sensorVersion >= v146; }
        }

        // 2.1.0 22/07/10 New 2.1.0 Features
        public bool MeasurementUnits
        {
            get { return _sensorVersion >= v110; }
        }

        // 2.1.0 features
        public bool WashoutTime
        {
            get { return _sensorVersion >= v110; }
        }

        // 2.1.0 maximum of 16 zones
        public bool Zones16
        {
            get { return _sensorVersion >= v110; }
        }

        // 2.1.0 maximum of 16 channels
        public bool Channel16
        {
            get { return _sensorVersion >= v110; }
        }
        
        // 2.2.0 API chanels detector
        public bool CountingPulseChannels
        {
            get { return _sensorVersion >= v120; }
        }

        // 2.4.6 stop bar crossing timestamp, count, and lane global switches
        public bool TrackZonesChannelMsg
        {
            get { return _sensorVersion >= v146; }
        }

        // 2.4.6 constrained track processing and dominant active bin 
        public bool DominantActiveBinMsg
        {
            get { return _sensorVersion >= v146; }
        }

 #region firmware information dependent features
        // radar image available
        public bool RadarImage 
        {
            // Gated on the v200 beta date rather than v200Release, so beta firmware already
            // qualifies.
            get { return _sensorVersion >= v200; }
        }

        // 2.3.0 channel speed range filters
        public bool ChannelSpeedFilters
        {
            get { return _sensorVersion >= v200;}
        }

        // 2.1.0 row sensor development support
        public bool QueueForming
        {
            get { return _sensorVersion >= v145; }
        }

        public bool PresenceUpdateTime
        {
            get { return _sensorVersion >= v145; }
        }

        public bool UnconstrainedTracks
        {
            // True from v145 through v202Rail2 inclusive, except firmware dated exactly
            // v210Release. Later firmware such as v220Alpha reports false. The exclusion is an
            // exact equality, so a build dated a day after v210Release passes.
            get { return _sensorVersion >= v145 && _sensorVersion <= v202Rail2 && _sensorVersion != v210Release; }
        }
        // 2.4.2 long washout settings
        public bool LongWashout
        {
            get { return _sensorVersion >= v145 && _sensorVersion <= v202Rail2 && _sensorVersion != v210Release; }
        }

        // 2.4.6 enable bin phase map
        public bool PhaseMap
        {
            get { return _sensorVersion >= v200; }
        }

        public bool WriteThresholds
        {
            get { return _sensorVersion >= v200; }
        }
        // 2.4.2 user channel mode threshold details
        public bool UserChannelMode
        {
            get { return _sensorVersion >= v200; }
        }

		public bool SysTimeStamp
		{
            get { return _sensorVersion >= v200; }
		}

        public bool TwoByteWashout // 2 bytes required for long washout
        {
            get { return _sensorVersion >= v201; }
        }

        // long rail sensor extend delay
        public bool RailLongExtendDelay
        {
            // Needs both the rail flag and the same window, so it is never true before RailSensor
            // is set.
            get { return _railSensor && _sensorVersion >= v202Rail && _sensorVersion <= v202Rail2 && _sensorVersion != v210Release; }
        }

        // V3 release, approximately, new firmware for shadows, sameted, etc
        public bool Oscillation
        {
            // Only non-rail sensors from v220Alpha on; ChannelInactive and CwRawData apply the
            // same rule from v220Alpha3.
            get { return _sensorVersion >= v220Alpha && !_railSensor; }
        }

        // v3 release, new parameter indicates if channel became inactive or ended in detection
        public bool ChannelInactive
        {
            get { return _sensorVersion >= v220Alpha3 && !_railSensor; }
        }


        // 2.4.10 new channel histogram from CW, not used for anything but current algs
        public bool CwRawData
        {
            get { return _sensorVersion >= v220Alpha3 && !_railSensor; }
        }

        public bool SlowHistogram
        {
            // There is no rail check, so rail sensors qualify by date alone.
            get { return _sensorVersion >= v220Alpha4;}
        }

        public bool NewFpaa
        {
            get { return _sensorVersion >= v230; }
        }

#endregion
    }
}
