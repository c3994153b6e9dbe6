/*
 * Starts the echo bit-error-rate test by running radio slave command 0x19 with sub-command 0x03,
 * with a response expected. The command is available only when the capability set includes
 * RFStartEchoBitErrorRate.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiRadioStartEchoBitErrorRateCommand : IRadioStartEchoBitErrorRateCommand, ICapabilityDependentCommand {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte StartEchoBitErrorSubCommand = 0x03;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StartEchoBitErrorRate() {
            _logger.Debug("Start echo bit error rate sub command.");
            // Because true is passed, the two status bytes are read and the write-error check
            // runs, so a reported write error is thrown here.
            _slaveCommandExecutor.ExecuteSlaveCommand(new byte[] {
                RadioSlaveCommandCode, StartEchoBitErrorSubCommand }, true);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) {
            return capabilities.Contains(Capability.RFStartEchoBitErrorRate);
        }
    }
}
