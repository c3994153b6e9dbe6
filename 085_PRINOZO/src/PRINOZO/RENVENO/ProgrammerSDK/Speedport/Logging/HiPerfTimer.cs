using MS.Kernel32;
using System.Diagnostics.CodeAnalysis;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Logging
{
    /// <summary>
    /// Utility class to help calculate durations of actions.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class HiPerfTimer
    {
        /// <summary>
        /// Timestamp of action start.
        /// </summary>
        private long startTime;

        /// <summary>
        /// Timestamp of action end.
        /// </summary>
        private long stopTime;

        /// <summary>
        /// Frequency of the high-resolution performance counter.
        /// </summary>
        private long freq;

        /// <summary>
        /// Initialize HiPerfTimer.
        /// </summary>
        public HiPerfTimer() 
        {
            startTime = 0;
            stopTime = 0;
            // If the frequency query fails, freq is forced to zero. Every duration and snapshot
            // property checks for that zero and returns 0.
            if (!NativeMethods.QueryPerformanceFrequency(out freq))
            {
                // high-performance counter not supported
                freq = 0;
            }
        }

        /// <summary>
        /// Start the timer.
        /// </summary>
        public void Start() 
        {
            NativeMethods.QueryPerformanceCounter(out startTime);
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Stop() 
        {
            NativeMethods.QueryPerformanceCounter(out stopTime);
        }

        /// <summary>
        /// Show duration in seconds.
        /// </summary>
        public double DurationInSeconds
        {
            get
            {
                // A zero frequency means the counter is unsupported, and every duration then reads
                // as zero instead of dividing by zero.
                if (freq != 0)
                {
                    // Calculate the difference in start and stop times
                    // in seconds.
                    double durationSeconds = (double)(stopTime - startTime) / (double)freq;

                    // Return the duration of the timer (in seconds)
                    return durationSeconds;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Show duration in milliseconds.
        /// </summary> 
        public double DurationInMs
        {
            get
            {
                // The difference is scaled by 1000 before dividing so sub-second ticks survive.
                // With freq 10,000,000 and a difference of 25,000 ticks, this gives 2.5 ms.
                if (freq != 0)
                {
                    // Calculate the difference in start and stop times
                    // in milliseconds.
                    double durationMs = ((1000.00d * (stopTime - startTime)) / freq);

                    // Return the duration of the timer (in milliseconds)
                    return durationMs;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// The seconds duration is rounded with the half-down rule in RoundToNearestInteger.
        /// </summary>
        public long DurationInWholeSeconds
        {
            get
            {
                return HiPerfTimer.RoundToNearestInteger(DurationInSeconds);
            }
        }

        private static long RoundToNearestInteger(double dValue)
        {
            var iValue = (long)dValue;

            // Values are rounded half down, so 2.5 becomes 2 and 2.6 becomes 3. Negative inputs
            // truncate toward zero and are never rounded away from it.
            if ((dValue - iValue) > 0.5)
            {
                iValue += 1;
            }

            return iValue;
        }

        /// <summary>
        /// The millisecond duration is rounded with the same half-down rule.
        /// </summary>
        public long DurationInWholeMs
        {
            get
            {
                return HiPerfTimer.RoundToNearestInteger(DurationInMs);
            }
        }

        /// <summary>
        /// Show current snapshot in seconds.
        /// </summary>
        public double SnapShotInSeconds
        {
            get
            {
                // The snapshot is time since the counter's own origin, not since Start, so it
                // suits ordering log entries but not measuring a span.
                long lCurrent = 0;

                if (freq != 0)
                {
                    // Get current snapshot.
                    NativeMethods.QueryPerformanceCounter(out lCurrent);

                    // Calculate the current ellapsed time
                    // in seconds.
                    double durationSeconds = (double)lCurrent / (double)freq;

                    // Return the duration of the timer (in seconds)
                    return (double)durationSeconds;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Show current snapshot in milliseconds.
        /// </summary>        
        public double SnapShotInMs
        {
            get
            {
                long lCurrent = 0;

                if (freq != 0)
                {
                    // Get current snapshot.
                    NativeMethods.QueryPerformanceCounter(out lCurrent);

                    // Calculate the current ellapsed time
                    // in milliseconds.
                    double durationMs = (1000.00d * lCurrent) / freq;

                    // Return the duration of the timer (in milliseconds)
                    return durationMs;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Whole seconds since the counter origin. This is 0 when the counter is unsupported.
        /// </summary>
        public long SnapShotInWholeSeconds
        {
            get
            {
                return HiPerfTimer.RoundToNearestInteger(SnapShotInSeconds);
            }
        }

        /// <summary>
        /// This value prefixes each log line, so entries from one run stay ordered by counter time.
        /// </summary>
        public long SnapShotInWholeMs
        {
            get
            {
                return HiPerfTimer.RoundToNearestInteger(SnapShotInMs);
            }
        }
    }
}
