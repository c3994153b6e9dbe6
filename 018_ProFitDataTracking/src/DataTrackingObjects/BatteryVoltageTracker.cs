/*
 * Keeps running statistics of battery voltage readings in millivolts: AppendMeasurement updates
 * them one reading at a time, and GetSummary reports them as one text line. Minimum, maximum and
 * sum are kept directly, while mean and sample variance are updated from their previous values, so
 * no list of readings is stored. One lock object guards every read and write of the fields, so
 * readings and summaries may come from different threads. GetSummary returns null until at least
 * one reading has arrived.
 */
using System;
using System.Globalization;
using System.Text;

namespace ProFit.DataTracking.DataTrackingObjects
{
    public class BatteryVoltageTracker
    {
        #region Member Fields

        private int     _min;
        private int     _max;
        private ulong   _voltageSum;
        private uint    _numReadings;
        private double  _variance;
        private double  _previousVariance;
        private double  _average;
        private double  _previousAverage;

        // Read-only fields.
        private readonly object _batteryVoltageLock = new object();
        private readonly int    _approxPollIntervalInMs;

        #endregion

        #region Ctors

        public BatteryVoltageTracker( int approxPollIntervalInMs)
        {
            _approxPollIntervalInMs = approxPollIntervalInMs;
            _voltageSum             = 0;
            _numReadings            = 0;
            // Starting at the extreme int values makes the first reading replace both the minimum
            // and the maximum.
            _min                    = Int32.MaxValue;
            _max                    = Int32.MinValue;
            _variance               = 0;
            _previousVariance       = 0;
            _average                = 0;
            _previousAverage        = 0;
        }

        #endregion

        private bool HasData()
        {
            return _numReadings != 0U;
        }

        /// <summary>
        /// Update battery level statistics for log summary.
        /// </summary>
        /// <param name="voltageInMv">The last measured battery level</param>
        public void AppendMeasurement( int voltageInMv)
        {
            lock( _batteryVoltageLock)
            {
                if( voltageInMv < _min)
                {
                    _min = voltageInMv;
                }

                if( voltageInMv > _max)
                {
                    _max = voltageInMv;
                }

                _voltageSum += (ulong) voltageInMv;

                // Special case for first reading.
                if( _numReadings == 0)
                {
                    // With one reading the variance stays 0, and returning here keeps the n - 1
                    // divisor below from being zero.
                    _average = _voltageSum / (double) ++_numReadings;
                    return;
                }

                _previousAverage   = _average;
                _average           = _voltageSum / (double) ++_numReadings;
                
                _previousVariance = _variance;
                // Incremental sample variance: the old variance times n - 2, plus the product of
                // the reading's distances from the new and the old mean, all divided by n - 1.
                // Example: readings 4000 then 4002 give old mean 4000, new mean 4001, variance (0
                // + 1 × 2) / 1 = 2.
                _variance         = ( ( _numReadings - 2) * _previousVariance + ( voltageInMv - _average) * ( voltageInMv - _previousAverage) ) / ( _numReadings - 1);
            }
        }

        private double GetMean()
        {
            lock( _batteryVoltageLock)
            {
                // With no readings this is 0 / 0.0, which gives NaN, so GetSummary calls it only
                // after HasData.
                return _voltageSum / (double) _numReadings;
            }
        }

        public string? GetSummary()
        {
            lock( _batteryVoltageLock)
            {
                if( !HasData())
                {
                    return null;
                }

                // Output looks like "min mV: 3990, mean mV: 4001.5, max mV: 4010, variance mV: 2",
                // with the mean rounded to 2 decimals and the variance to 4, all in invariant
                // culture.
                StringBuilder message = new("");
                message.Append("min mV: " + _min.ToString(CultureInfo.InvariantCulture) + ", ");
                // GetMean takes the same lock again while this thread already holds it; Monitor
                // locks are re-entrant, so this does not block.
                message.Append("mean mV: " + Math.Round( GetMean(), 2).ToString(CultureInfo.InvariantCulture) + ", ");
                message.Append("max mV: " + _max.ToString(CultureInfo.InvariantCulture) + ", ");
                message.Append("variance mV: " + Math.Round( _variance, 4).ToString(CultureInfo.InvariantCulture));
                return message.ToString();
            }
        }
    }
}
