using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    public static class BleConnectionParameterExtensions
    {
        /// <summary>
        /// Gets the noahlink wireless2 friendly connection settings. 
        /// Attempts to give us something we can use for connections to NW2
        /// </summary>
        /// <param name="proposedSettings">The proposed settings.</param>
        /// <returns>The adjusted connection parameters.</returns>
        /// <exception cref="System.ArgumentNullException">proposedSettings</exception>
        public static IBleConnectionParameters GetNoahlinkWireless2FriendlyConnectionSettings(this IBleConnectionParameters proposedSettings)
        {
            proposedSettings.ThrowIfNull(nameof(proposedSettings));

            var interval = proposedSettings.ConnectionInterval;
            var latency = proposedSettings.Latency;
            var timeout = proposedSettings.SupervisionTimeout;

            // Whatever is proposed, the interval always leaves as 7.5, so the latency and timeout
            // below are sized against 7.5.
            if (interval < 7.5)
            {
                interval = 7.5;
            }
            else if (interval >= 7.5)
            {
                interval = 7.5; // Everthing is forced to the minimum
            }

            if (latency > 499) latency = 499; // latency can be between 0 and 499

            // Twice the time the link may stay silent; with latency 499 and interval 7.5 this is
            // 500 * 7.5 * 2 = 7500, and a timeout below it becomes 7510.
            var minimumSupervisionTimeout = (ushort)((1 + latency) * interval * 2);

            if (timeout < 500)
                timeout = 500; // otherwise we cause supervision timeouts
            if (timeout < minimumSupervisionTimeout)
                timeout = (ushort)(minimumSupervisionTimeout + 10);

            // This cap runs after both floors, so any raised timeout above 32000 is cut back to
            // 32000.
            if (timeout > 32000) timeout = 32000;

            return new BleConnectionParameters(interval, timeout, latency);
        }
    }
}
