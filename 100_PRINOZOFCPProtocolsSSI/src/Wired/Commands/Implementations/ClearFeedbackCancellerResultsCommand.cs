/*
 * Sends a one-byte clear command, 0x17 unless overridden, through the slave-command executor and
 * then logs it. The executor and logger are injected fields that must be filled before the call.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class ClearFeedbackCancellerResultsCommand : IClearFeedbackCancellerResultsCommand
    {
        public const byte DefaultClearEepromCommandCode = 0x17;

        private readonly byte _clearEepromCommand;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public ClearFeedbackCancellerResultsCommand(byte clearEepromCommand = DefaultClearEepromCommandCode)
        {
            _clearEepromCommand = clearEepromCommand;
        }

        public async Task ClearTalnomexResultsAsync()
        {
            // This uses the slave-command path with the flag set to true, unlike the abort
            // command, which writes through the raw exchange connection.
            await _executor.ExecuteSlaveCommandAsync(new[] { _clearEepromCommand }, true).ConfigureAwait(false);
            _logger.Debug("Clear TalnoMex EEPROM");
        }
    }
}
