/*
 * Stops the bit-error-rate test by running radio slave command 0x19 with sub-command 0x04, with a
 * response expected. The command is available only when the capability set includes
 * RFStopBitErrorRate.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiRadioStopEchoBitErrorRateCommand : IRadioStopEchoBitErrorRateCommand, ICapabilityDependentCommand {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte StopBitErrorSubCommand = 0x04;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StopEchoBitErrorRate() {
            _logger.Debug("Stop bit error rate sub command.");
            // Because true is passed, the returned status is stored and checked, so a reported
            // write error is thrown here.
            _slaveCommandExecutor.ExecuteSlaveCommand(new byte[] {
                RadioSlaveCommandCode, StopBitErrorSubCommand}, true);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) {
            return capabilities.Contains(Capability.RFStopBitErrorRate);
        }
    }
}
