using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Command for getting RSSI test results for Wireless.
    /// </summary>
    public class WirelessGetRssiTestResultsCommand : IWirelessGetRssiTestResultsCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The code for the radio slave command.
        /// </summary>
        private const byte RadioSlaveCommandCode = 0x19;

        /// <summary>
        /// The code for Get RSSI test results sub command.
        /// </summary>
        private const byte RadioGetRssiTestResultsSubCommandCode = 0x11;

        /// <summary>
        /// The slave command processor
        /// </summary>
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _slaveCommandProcessor;

        /// <summary>
        /// The logger
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public RssiTestResults GetRssiTestResults()
        {
            // The radio command takes a sub-command byte selecting the RSSI test results.
            _logger.Debug($"Get RSSI Test Results");
            // Exactly two reply bytes are requested; byte 0 holds the sync word and byte 1 the
            // no-signal result.
            var response = _slaveCommandProcessor.ProcessSlaveCommand(
                new byte[] { RadioSlaveCommandCode, RadioGetRssiTestResultsSubCommandCode }, 2);
            return new RssiTestResults()
            {
                SyncWord = response[0],
                NoSig = response[1]
            };
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // Only offered when the device reports the RFGetRssiTestResults capability.
            return capabilities.Contains(Capability.RFGetRssiTestResults);
        }
    }
}
