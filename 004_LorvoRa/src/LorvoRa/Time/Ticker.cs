using System.Runtime.InteropServices;

namespace LorvoRa.Time
{
	/// <summary>
	/// Defines a typical time interval in numeric format (counter).
	/// </summary>
    public class Ticker
    {
        #region internal variabls
        protected long _baselineTicks;
        #endregion

        #region Import of system functions
        /// <summary>
        /// P/Invoke resolves a DLL only on the first call of a function. The platform not selected
        /// by BaseGlobals.FullFramework never loads its DLL, so both import sets can coexist.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
        static extern int CEQueryPerformanceFrequency(ref long lpFrequency);

        [DllImport("coredll.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
        static extern int CEQueryPerformanceCounter(ref long lpPerformanceCount);

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
        static extern int QueryPerformanceFrequency(ref long lpFrequency);

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
        static extern int QueryPerformanceCounter(ref long lpPerformanceCount);
        #endregion

        public Ticker()
        {
            // Starts from the current counter, so readings begin near zero rather than at the raw
            // system count.
            ResetBaseline(false);
        }

        /// <summary>
        /// Gets the actual number of ticks from the system clock.
        /// </summary>
        public long ActualTicks
        {
            get
            {
                long performanceCounter = 0;
                if (BaseGlobals.FullFramework)
                {
                    QueryPerformanceCounter(ref performanceCounter);
                }
                else
                {
                    CEQueryPerformanceCounter(ref performanceCounter);
                }
                return performanceCounter;
            }
        }

        /// <summary>
        /// Gets the current number of ticks for the Ticker object.
        /// </summary>
        public long CurrentTicks
        {
            get
            {
                return (ActualTicks - _baselineTicks);
            }
        }

        /// <summary>
        /// Gets the number of full seconds that have elapsed.
        /// </summary>
        public long SecondTicks
        {
            get
            {
                long performanceFreq = 0;
                if (BaseGlobals.FullFramework)
                {
                    QueryPerformanceFrequency(ref performanceFreq);
                }
                else
                {
                    CEQueryPerformanceFrequency(ref performanceFreq);
                }

                // Integer division drops the fraction. At a frequency of 3,579,545 and 7,500,000
                // elapsed ticks, this returns 2.
                long seconds = CurrentTicks / performanceFreq;

                return seconds;
            }
        }

        /// <summary>
        /// Gets the number of milliseconds that have elapsed.
        /// </summary>
        public long MillisecondTicks
        {
            get
            {
                long performanceFreq = 0;
                if (BaseGlobals.FullFramework)
                {
                    QueryPerformanceFrequency(ref performanceFreq);
                }
                else
                {
                    CEQueryPerformanceFrequency(ref performanceFreq);
                }

                // Multiplying before dividing keeps sub-second precision. With the same numbers,
                // 7,500,000 * 1000 / 3,579,545 gives 2095 ms. Dividing first would give 2 * 1000 =
                // 2000.
                long milliseconds = CurrentTicks * 1000 / performanceFreq;

                return milliseconds;
            }
        }

        public long TickerBaseline
        {
            get
            {
                return _baselineTicks;
            }
        }

        /// <summary>
        /// Resets the ticker baseline.
        /// </summary>
        /// <param name="useSystemCounter">
        /// Use true to set the baseline to zero, so that the Ticker object returns the system's raw tick count.
        /// Use false to set the baseline (a zero reference) to the system's current tick counter, thereby
        /// typically resulting in the object returning a low current tick count.
        /// </param>
        public void ResetBaseline( bool useSystemCounter )
        {
            // The baseline is stored once. CurrentTicks subtracts it on every read, so the counter
            // itself is never changed.
            if (useSystemCounter)
            {
                _baselineTicks = 0;
            }
            else
            {
                _baselineTicks = ActualTicks;
            }
        }

    }

}
