/*
 * Stops a continuous wave tone by sending a two-byte radio slave command: group code 0x19 followed
 * by sub-command 0x06. Availability depends on the RFStopContinuousWaveTone capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StopContinuousWaveToneCommand : IStopContinuousWaveToneCommand, ICapabilityDependentCommand
    {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte RadioStopContinuousWaveSubCommandCode = 0x06;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StopContinuousWaveTone()
        {
            // This is logged before the send, so the message appears even when the command then
            // fails.
            _logger.Debug("Stop continuous wave tone");

            // No payload follows the sub-command, and the executor's default response setting
            // applies.
            _slaveCommandExecutor.ExecuteSlaveCommand(new[] { RadioSlaveCommandCode, RadioStopContinuousWaveSubCommandCode });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RFStopContinuousWaveTone);
        }
    }
}
