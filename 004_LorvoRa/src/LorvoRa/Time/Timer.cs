using System.Threading;

namespace LorvoRa.Time
{
    /// <summary>
    /// Defines a basic timer that increments elapsed, and provides events and intervals.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// Defines a delegate for Interval events.
        /// </summary>
        public delegate void TimerEvent();
        /// <summary>
        /// Defines an event that occurs when the desired interval has expired.
        /// </summary>
        public event TimerEvent IntervalExpired;

        private Ticker _ticker;
        private Mutex _mutex;

        /// <summary>
        /// Milliseconds from earlier runs. The current run is added from the ticker whenever a
        /// getter reads it.
        /// </summary>
        private long _elapsedTime;
        private bool _running;
        private int _interval;
        private long _lastInterval;

        private Thread _thread;
        private bool _stop;

        public Timer()
        {
            _interval = 0;
            _running = false;
            _elapsedTime = 0;
            _stop = true;
            // This thread is never started; Go creates a fresh thread before each start.
            _thread = new Thread(new ThreadStart(TimerThread));
            _mutex = new Mutex();
        }

        /// <summary>
        /// Gets a value indicating if the timer is currently running.
        /// </summary>
        public bool Running
        {
            get
            {
                return _running;
            }
        }

        /// <summary>
        /// Gets or sets the current timer interval.
        /// </summary>
        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                // Taken so CheckInterval on the timer thread never sees the interval change in the
                // middle of a check.
                _mutex.WaitOne();
                _interval = value;
                _mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Gets the current elapsed hour.
        /// </summary>
        public int CurrentHour
        {
            get
            {
                // Before the first Go there is no ticker, and every getter returns 0.
                if (_ticker != null)
                {
                    long elapsed = _elapsedTime;
                    if (_running)
                    {
                        elapsed += _ticker.MillisecondTicks;
                    }

                    // Hours are not wrapped. For example, 3,725,500 ms reads as 1 h, 2 min, 5 s
                    // and 500 ms across the four getters.
                    int hour = (int)(elapsed / 3600000L);

                    return hour;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the current elapsed minute.
        /// </summary>
        public int CurrentMinute
        {
            get
            {
                if (_ticker != null)
                {
                    long elapsed = _elapsedTime;
                    if (_running)
                    {
                        elapsed += _ticker.MillisecondTicks;
                    }

                    int hour = (int)(elapsed / 3600000L);
                    elapsed -= hour * 3600000;

                    int minute = (int)(elapsed / 60000L);

                    return minute;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the current elapsed second.
        /// </summary>
        public int CurrentSecond
        {
            get
            {
                if (_ticker != null)
                {
                    long elapsed = _elapsedTime;
                    if (_running)
                    {
                        elapsed += _ticker.MillisecondTicks;
                    }

                    int hour = (int)(elapsed / 3600000L);
                    elapsed -= hour * 3600000;

                    int minute = (int)(elapsed / 60000L);
                    elapsed -= minute * 60000;

                    int second = (int)(elapsed / 1000L);

                    return second;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the current elapsed millisecond.
        /// </summary>
        public int CurrentMillisecond
        {
            get
            {
                if (_ticker != null)
                {
                    long elapsed = _elapsedTime;
                    if (_running)
                    {
                        elapsed += _ticker.MillisecondTicks;
                    }

                    int hour = (int)(elapsed / 3600000L);
                    elapsed -= hour * 3600000;

                    int minute = (int)(elapsed / 60000L);
                    elapsed -= minute * 60000;

                    int second = (int)(elapsed / 1000L);
                    elapsed -= second * 1000;

                    return (int)elapsed;
                }

                return 0;
            }

        }

        /// <summary>
        /// Threaded function that constantly calls the IntervalExpired event when the elapsed time interval has expired.
        /// </summary>
        private void TimerThread()
        {
            // Checks about every 10 ms, so events can arrive up to that much late. IntervalExpired
            // runs on this thread while the mutex is held. A handler calling Stop, Go or Interval
            // re-enters a mutex its thread already owns.
            while (true)
            {
                _mutex.WaitOne();
                
                if (_stop)
                {
                    _mutex.ReleaseMutex();
                    return;
                }

                CheckInterval();
                _mutex.ReleaseMutex();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Starts or continues the timer.
        /// </summary>
        public void Go()
        {
            // The first call creates the ticker; a call while already running changes nothing.
            _mutex.WaitOne();
            if (_ticker == null)
            {
                _ticker = new Ticker();
            }
            else if (_running)
            {
                _mutex.ReleaseMutex();
                return;
            }

            _thread = new Thread(new ThreadStart(TimerThread));
            _ticker.ResetBaseline(false);
            // Interval counting restarts with each Go.
            _lastInterval = 0;
            _running = true;
            _stop = false;
            _mutex.ReleaseMutex();
            _thread.Start();
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void Stop()
        {
            // Folds the current run into _elapsedTime before clearing _running, so the getters
            // keep the total. The thread exits on its next pass; Stop does not wait for it.
            _mutex.WaitOne();
            if (_ticker != null)
            {
                if (_running)
                {
                    _elapsedTime += _ticker.MillisecondTicks;
                }
            }
            _running = false;
            _stop = true;
            _mutex.ReleaseMutex();
        }

        // monitors interval and calls IntervalExpired event whenever interval has expired.
        /// <summary>
        /// Private interval monitor - invokes the IntervalExpired event when the interval has expired.
        /// </summary>
        private void CheckInterval()
        {
            // An interval of 0 or less raises no events. The next deadline counts from when the
            // event actually fired: with interval 250, a check at 257 fires, and the next event
            // comes at 507 or later.
            if (_interval > 0)
            {
                if (_ticker.MillisecondTicks >= (_lastInterval + _interval))
                {
                    _lastInterval = _ticker.MillisecondTicks;
                    if (IntervalExpired != null)
                        IntervalExpired();
                }

            }
        }

        /// <summary>
        /// Resets the timer to zero. The timer must be stopped to reset the timer.
        /// </summary>
        public void Reset()
        {
            _mutex.WaitOne();
            _elapsedTime = 0;
            _ticker = new Ticker();
            _running = false;
            _mutex.ReleaseMutex();
        }
    }
}
