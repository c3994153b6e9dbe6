/*
 * Runs the radio channel trim-and-tune sub-command through the slave command processor and returns
 * the first byte of its four-byte reply as an integer. The command is reported as available only
 * when the capability set includes RFTrimAndTune.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiRadioChannelTrimAndTuneCommand : PRINOZO.FCP.Protocols.SSI.Wired.Commands.IRadioChannelTrimAndTuneCommand, ICapabilityDependentCommand {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte RadioChannelTrimAndTuneSubCommandCode = 0x00;
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _slaveCommandProcessor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public int? ChannelTrimAndTune(int channel) {
            _logger.Debug("Executing Channel Trim and Tune command");
            // The channel is cast to byte, so only its low eight bits are sent. For example, 300
            // is sent as 44.
            byte[] commandResult = _slaveCommandProcessor.ProcessSlaveCommand(
                new byte[] {RadioSlaveCommandCode, RadioChannelTrimAndTuneSubCommandCode, (byte)channel}, 4);
            // Only the first of the four reply bytes is used. The result is always between 0 and
            // 255 and is never null.
            return System.Convert.ToInt32(commandResult[0]);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) {
            return capabilities.Contains(Capability.RFTrimAndTune);
        }
    }
}
