namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using System;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers.Connection;

    /// <summary>Extension methods on <see cref="IBleConnectionParameters"/>.</summary>
    public static class BleConnectionParameterExtensions
    {
        #region Private Constants

        /// <summary>Upper limit of the connection interval, in milliseconds.</summary>
        private const ushort UpperConnectionIntervalMilliseconds = 4000;

        #endregion

        #region Public Methods

        /// <summary>Calculates the maximum connection interval based on the current connection interval.</summary>
        /// <param name="connectionParameters">The connection parameters.</param>
        /// <returns>
        /// The connection interval plus 10 ms, capped at the upper connection interval limit.
        /// </returns>
        public static int GetMaximumConnectionInterval(this IBleConnectionParameters connectionParameters) =>
            Math.Min(
                (int) (connectionParameters.ConnectionInterval + 10d), 
                UpperConnectionIntervalMilliseconds);

        /// <summary>Get Noahlink-wireless-friendly connection parameters.</summary>
        /// <param name="proposedSettings">
        /// Proposed connection parameters. These parameters will be checked against Noahlink
        /// Wireless restrictions.
        /// </param>
        /// <returns>
        /// 'Legal' connection parameters for the Noahlink Wireless.
        /// </returns>
        /// <remarks>
        /// The Noahlink Wireless has very specific rules about the first connection parameters
        /// sent in the first connection event, and different restrictions on what every single
        /// subsequent connection parameter update can contain. Thus this is necessary to generate
        /// legal parameters.
        /// </remarks>
        public static IBleConnectionParameters GetNoahlinkWirelessFriendlyConnectionSettings(
            this IBleConnectionParameters proposedSettings)
        {
            proposedSettings.ThrowIfNull(nameof(proposedSettings));

            // Each parameter is clamped separately, and the timeout is checked last because its
            // lower bound depends on the clamped interval and latency.
            var connectionInterval = proposedSettings.ConnectionInterval;
            int latency = proposedSettings.Latency;
            int timeout = proposedSettings.SupervisionTimeout;

            // Verify no connection parameter is out of bounds.
            if (connectionInterval < 10d)
            {
                // The interval is raised to at least 10 ms and capped at 4000 ms. A value of
                // exactly 4000 stays 4000.
                connectionInterval = 10d;
            }
            else if (connectionInterval >= UpperConnectionIntervalMilliseconds)
            {
                connectionInterval = UpperConnectionIntervalMilliseconds;
            }

            // Peripheral latency may be up to 499 connection events.
            if (latency > 499)
            {
                latency = 499;
            }

            // The minimum legal supervision timeout depends on the connection interval and the latency.
            var minimumSupervisionTimeout = (1 + latency) * connectionInterval * 2d;

            // Any timeout below 500 becomes 500 first, and is then raised further when the
            // minimum worked out above is larger.
            if (timeout < 500)
            {
                timeout = 500;
            }

            if (timeout < minimumSupervisionTimeout)
            {
                // Bump it up if it's not legal.
                timeout = (int) (minimumSupervisionTimeout + 10);
            }

            // This cap comes after the raise, so a large interval and latency can give a timeout
            // below the minimum worked out above.
            if (timeout > 32000)
            {
                timeout = 32000;
            }

            return new BleConnectionParameters(connectionInterval, timeout, latency);
        }

        #endregion
    }
}
