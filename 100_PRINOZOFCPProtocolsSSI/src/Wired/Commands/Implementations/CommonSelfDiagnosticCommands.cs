/*
 * Runs a two-step device self-diagnostic in which one single-byte command records a baseline and
 * another performs the test, with codes defaulting to 0x14 and 0x15. Each command executes
 * synchronously on the thread pool. When the firmware is configured as not reporting completion,
 * the method then sleeps for a fixed duration, four seconds unless the constructor supplies a
 * positive override. The returned task completes only after that wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonSelfDiagnosticCommands : ISelfDiagnosticCommands, ICapabilityDependentCommand
    {
        private readonly byte _selfDiagInitCommandCode;
        private readonly byte _selfDiagTestCommandCode;
        private readonly bool _firmwareReportsCompletionOfCommand;

        private readonly TimeSpan _recordDiagnosticBaselineDuration = TimeSpan.FromSeconds(4);
        private readonly TimeSpan _performDiagnosticsDuration = TimeSpan.FromSeconds(4);

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public CommonSelfDiagnosticCommands(
            bool firmwareReportsCompletionOfCommand,
            TimeSpan? performDiagnosticsDuration = null,
            TimeSpan? recordDiagnosticBaselineDuration = null,
            byte selfDiagInitCommandCode = 0x14,
            byte selfDiagTestCommandCode = 0x15)
        {
            _firmwareReportsCompletionOfCommand = firmwareReportsCompletionOfCommand;
            _selfDiagInitCommandCode = selfDiagInitCommandCode;
            _selfDiagTestCommandCode = selfDiagTestCommandCode;

            // Null, zero or negative durations are ignored, and the four-second default stays.
            if (performDiagnosticsDuration != null && performDiagnosticsDuration > TimeSpan.Zero)
            {
                _performDiagnosticsDuration = performDiagnosticsDuration.Value;
            }

            if (recordDiagnosticBaselineDuration != null && recordDiagnosticBaselineDuration > TimeSpan.Zero)
            {
                _recordDiagnosticBaselineDuration = recordDiagnosticBaselineDuration.Value;
            }
        }

        public async Task RecordDiagnosticBaselineAsync()
        {
            // Task.Run moves the blocking ExecuteSlaveCommand call off the caller's thread.
            await Task.Run(() => _connection.ExecuteSlaveCommand(new[] { _selfDiagInitCommandCode }, true)).ConfigureAwait(false);
            _logger.Debug("Record Self Diagnostics Baseline");

            // When the firmware reports completion, the command's return marks the end of the step
            // and no wait follows.
            if (!_firmwareReportsCompletionOfCommand)
            {
                // Thread.Sleep blocks the thread running this continuation for the full duration
                // rather than yielding it.
                Thread.Sleep(_recordDiagnosticBaselineDuration);
            }
        }

        public async Task PerformDiagnosticsAsync()
        {
            await Task.Run(() => _connection.ExecuteSlaveCommand(new[] { _selfDiagTestCommandCode }, true)).ConfigureAwait(false);
            _logger.Debug("Perform Self Diagnostics");

            if (!_firmwareReportsCompletionOfCommand)
            {
                // Uses the separate test duration, which may differ from the baseline duration.
                Thread.Sleep(_performDiagnosticsDuration);
            }
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.SelfDiagnostics);
        }
    }
}
