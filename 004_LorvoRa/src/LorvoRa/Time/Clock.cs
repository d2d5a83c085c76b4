using System;

namespace LorvoRa.Time
{
    /// <summary>
    /// Time of day that starts from a given or system time and moves forward with its own Ticker.
    /// </summary>
    public class Clock
    {
        private int _hour, _minute, _second, _millisecond;
        private Ticker _ticker;

        public Clock()
        {
            _ticker = new Ticker();

            //Initialize clock to system time
            DateTime dt = DateTime.Now;
            _hour = dt.Hour;
            _minute = dt.Minute;
            _second = dt.Second;
            _millisecond = (int)(_ticker.MillisecondTicks);
        }

        /// <summary>
        /// Initialize a new instance of the Clock class with a specific hour, minute, and second reference.
        /// </summary>
        /// <param name="h">Starting hour.</param>
        /// <param name="m">Starting minute.</param>
        /// <param name="s">Starting second.</param>
        public Clock(int h, int m, int s)
        {
            _ticker = new Ticker();

            //Fall back to system time for out-of-range values
            DateTime dt = DateTime.Now;
            // Each field falls back on its own. Clock(25, 10, 5) takes the current system hour and
            // keeps 10 min 5 s.
            _hour = h;
            if (_hour < 0 || _hour >= 24)
            {
                _hour = dt.Hour;
            }

            _minute = m;
            if (_minute < 0 || _minute >= 60)
            {
                _minute = dt.Minute;
            }

            _second = s;
            if (_second < 0 || _second >= 60)
            {
                _second = dt.Second;
            }
            _millisecond = (int)(_ticker.MillisecondTicks);
        }

        /// <summary>
        /// Gets the hour of the day for the current time.
        /// </summary>
        public int CurrentHour
        {
            get
            {
                // Seconds since the start time plus elapsed ticks, with hours wrapping past 24.
                // For example, 23:59:30 plus 45 s is 86415 s, which is hour 24 and returns 0.
                long sec = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
                long h = 0;
                h = sec / 3600;

                while (h >= 24)
                    h -= 24;

                return (int)h;
            }
        }

        /// <summary>
        /// Gets the minute of the hour for the current time.
        /// </summary>
        public int CurrentMinute
        {
            get
            {
                long sec = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
                long h = 0;
                h = sec / 3600;

                return (int)((sec - h * 3600) / 60);
            }
        }

        /// <summary>
        /// Gets the second of the minute for the current time.
        /// </summary>
        public int CurrentSecond
        {
            get
            {
                long origSec = _hour * 3600 + _minute * 60 + _second + _ticker.SecondTicks;
                long h = 0;
                h = origSec / 3600;

                long sec = origSec - h * 3600;
                long m = sec / 60;
                return (int)(sec - m * 60);

            }
        }

        /// <summary>
        /// Gets the millisecond of the second for the current time.
        /// </summary>
        public int CurrentMillisecond
        {
            get
            {
                // The largest start value, 23*3600000 + 59*60000 + 59*1000 = 86,399,000, fits in
                // int before it is widened to long.
                long origMs = _hour * 3600000 + _minute * 60000 + _second * 1000 + _ticker.MillisecondTicks;
                long h = 0, m = 0, s = 0, ms = 0;

                h = origMs / 3600000;

                ms = origMs - h * 3600000;
                m = ms / 60000;
                ms = ms - m * 60000;
                s = ms / 1000;
                ms = ms - s * 1000;

                return (int)(ms);

            }
        }
    }
}
