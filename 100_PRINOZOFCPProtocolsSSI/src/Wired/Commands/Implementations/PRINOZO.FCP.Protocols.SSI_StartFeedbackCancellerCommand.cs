/*
 * Sends a one-byte slave command that starts initialisation, asking for a response, and then logs.
 * The command byte defaults to 0x18, and the constructor can replace it with any other byte.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StartFeedbackCancellerCommand : IStartFeedbackCancellerCommand
    {
        public const byte DeafultStartInitializationCommandCode = 0x18;
        private readonly byte _startInitializationCommandCode;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public StartFeedbackCancellerCommand(byte startFeedbackCancellerCommandCode = DeafultStartInitializationCommandCode)
        {
            _startInitializationCommandCode = startFeedbackCancellerCommandCode;
        }

        public void StartInitialization()
        {
            // expectResponse is true here, and the log line runs only after this call returns.
            _executor.ExecuteSlaveCommand(new[] {_startInitializationCommandCode}, expectResponse: true);
            _logger.Debug("Start TalnoMex");
        }
    }
}
