/*
 * Holds a validated, immutable set of BLE connection parameters: an interval in milliseconds, a
 * supervision timeout and a latency. The constructor and the static Validate run the same checks.
 * Only the constructor keeps the interval rounded to a 1.25 ms step, so the stored interval can
 * differ from the one passed in.
 */
using System;

namespace PRINOZO.FCP.Programmers.Connection
{
    public class BleConnectionParameters : IBleConnectionParameters, IEquatable<IBleConnectionParameters>
    {
        public BleConnectionParameters(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            // Storing the rounded value means that 11 is kept as 11.25, and Equals compares these
            // rounded values.
            ConnectionInterval = ValidateParametersAndRoundConnectionInterval(connectionInterval, supervisionTimeout, latency);
            Latency = latency;
            SupervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        /// The parameters the BLE programmers use unless told otherwise: 10 ms interval, 3 s supervision timeout, no latency.
        /// </summary>
        public BleConnectionParameters() : this(10, 3000)
        {
        }

        public double ConnectionInterval { get; }

        public int Latency { get; }

        public int SupervisionTimeout { get; }

        /// <summary>
        /// Throws ArgumentOutOfRangeException naming the first bad parameter, and discards the
        /// rounded interval.
        /// </summary>
        public static void Validate(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            ValidateParametersAndRoundConnectionInterval(connectionInterval, supervisionTimeout, latency);
        }

        private static double ValidateParametersAndRoundConnectionInterval(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            connectionInterval = Math.Round(connectionInterval / 1.25) * 1.25; // round to the nearest multiple of 1.25.
            if (connectionInterval < 7.5 || connectionInterval > 4000)
            {
                throw new ArgumentOutOfRangeException(nameof(connectionInterval));
            }

            // Because latency is checked before the timeout, a supervisionTimeout of 0 gives a
            // bound of (int)(-1) = -1 and is reported as a latency error.
            if (latency < 0 || latency > Math.Min((int) (supervisionTimeout / (connectionInterval * 2) - 1), 500))
            {
                throw new ArgumentOutOfRangeException(nameof(latency));
            }

            // With the defaults, the bound is max(1*10*2, 100) = 100, so 3000 passes.
            if (supervisionTimeout <= Math.Max((1 + latency) * connectionInterval * 2, 100) || supervisionTimeout > 32000)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeout));
            }

            return connectionInterval;
        }

        public override string ToString()
        {
            // The invariant culture keeps the decimal point as '.', for example in 11.25.
            return FormattableString.Invariant($"Connection interval: {ConnectionInterval}, Supervision Timeout: {SupervisionTimeout}. Latency: {Latency}.");
        }

        public bool Equals(IBleConnectionParameters other)
        {
            if (other == null)
            {
                return false;
            }

            return other.ConnectionInterval == ConnectionInterval && other.Latency == Latency && other.SupervisionTimeout == SupervisionTimeout;
        }
    }
}
