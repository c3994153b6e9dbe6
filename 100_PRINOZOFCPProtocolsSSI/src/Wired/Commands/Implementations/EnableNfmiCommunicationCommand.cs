using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the slave command that toggles the NFMI communication to be active/inactive.
    /// </summary>
    public class EnableNfmiCommunicationCommand : IEnableNfmiCommunicationCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38;

        /// <summary>
        /// The SSI sub-command code to toggle the NFMI communication.
        /// </summary>
        public const byte EnableNfmiRadioSubCommandCode = 10;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public void ToggleNfmiCommunication(bool enableNfmiCommunication)
        {
            // The device takes a single payload byte: 0x01 switches the link on and 0x00 switches
            // it off.
            var result = enableNfmiCommunication ? (byte)0x01 : (byte)0x00;
            var slaveCommandBuffer = new[] { result };
            // The payload follows the parent and sub-command header that the sub-command executor
            // builds.
            _subCommandExecutor.ExecuteCommand(
                NfmiParentCommandCode,
                EnableNfmiRadioSubCommandCode,
                slaveCommandBuffer);

            // Logged after the executor returns, so an exception from the executor skips this
            // entry.
            _logger.Debug("Set NFMI Radio Enabled -> {0}", enableNfmiCommunication);
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // The command is offered only when the device reports the wireless-enable capability.
            return capabilities.Contains(Capability.NfmiEnableWireless);
        }
    }
}
