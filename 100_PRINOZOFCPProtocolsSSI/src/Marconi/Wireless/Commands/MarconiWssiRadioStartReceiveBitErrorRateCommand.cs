/*
 * Starts the receive bit-error-rate test by running radio slave command 0x19 with sub-command 0x02
 * and a packet count byte, with a response expected. The command is available only with the
 * RFReceiveBitErrorRate capability.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiRadioStartReceiveBitErrorRateCommand : IRadioStartReceiveBitErrorRateCommand, ICapabilityDependentCommand {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte StartReceiveBitErrorSubCommand = 0x02;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StartReceiveBitErrorRate(int packetCount) {
            _logger.Debug("Start receive bit error rate sub command.");
            // The packet count is cast to byte, so 256 is sent as 0. With a response expected, a
            // write error is thrown from here.
            _slaveCommandExecutor.ExecuteSlaveCommand(new byte[] {
                RadioSlaveCommandCode, StartReceiveBitErrorSubCommand, (byte)packetCount}, true);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) {
            return capabilities.Contains(Capability.RFReceiveBitErrorRate);
        }
    }
}
