/*
 * Clears the feedback canceller results by logging the request and then sending a one-byte slave
 * command through the injected executor, awaited without resuming on the captured context.
 */
namespace PRINOZO.FCP.Protocols.SSI.Roxo.Commands
{
    using System.Threading.Tasks;
    using FCP.Protocols.Commands;
    using FCP.Protocols.SSI.Wired.Commands;
    using PRINOZO.Common.ComponentFramework;
    using Common.Logging;

    public class RoxoClearFbc : IClearFeedbackCancellerResultsCommand
    {
        private const byte ClearFbcCommandCode = 0x22;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public async Task ClearTalnomexResultsAsync()
        {
            _logger.Debug("Clear FBC");

            await _executor.ExecuteSlaveCommandAsync(new[] { ClearFbcCommandCode }).ConfigureAwait(false);
        }
    }
}
