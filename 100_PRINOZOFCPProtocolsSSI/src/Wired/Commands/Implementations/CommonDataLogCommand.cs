/*
 * Controls device data logging with two command codes given to the constructor. The enable code
 * followed by 1 turns logging on, and followed by 0 turns it off. The reset code is sent alone.
 * Enable and Disable block on their async counterparts. Every send uses the executor with the flag
 * false and is logged afterwards, so nothing is logged for a send that throws.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Threading.Tasks;
using static PRINOZO.Common.Extensions.System.TaskExtensions;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonDataLogCommand : IDataLogCommand
    {
        private readonly byte _enableCommandCode;
        private readonly byte _resetCommandCode;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonDataLogCommand(byte enableCommandCode, byte resetCommandCode)
        {
            _enableCommandCode = enableCommandCode;
            _resetCommandCode = resetCommandCode;
        }

        public void Enable()
        {
            EnableAsync().AwaitSynchronously();
        }

        public async Task EnableAsync()
        {
            // Two bytes: the enable code, then 1 for on.
            await _executor.ExecuteSlaveCommandAsync(new[] { _enableCommandCode, (byte)1 }, false).ConfigureAwait(false);
            _logger.Debug("Enable DataLog");
        }

        public void Disable()
        {
            DisableAsync().AwaitSynchronously();
        }

        public async Task DisableAsync()
        {
            // The same command code as enabling; only the trailing 0 selects off.
            await _executor.ExecuteSlaveCommandAsync(new[] { _enableCommandCode, (byte)0 }, false).ConfigureAwait(false);
            _logger.Debug("Disable DataLog");
        }

        public void Reset()
        {
        }

        public async Task ResetAsync()
        {
            // The reset command carries no argument byte.
            await _executor.ExecuteSlaveCommandAsync(new[] { _resetCommandCode }, false).ConfigureAwait(false);
            _logger.Debug("Reset DataLog");
        }
    }
}
