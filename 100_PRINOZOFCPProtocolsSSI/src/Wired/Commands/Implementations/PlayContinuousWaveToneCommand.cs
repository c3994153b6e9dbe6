/*
 * Starts a continuous-wave radio tone by sending radio command 0x19 and sub-command 0x05, followed
 * by the duration in milliseconds as encoded by To24BitBigEndianInt. Durations above the limit
 * throw before anything is logged or sent. The command reports itself available only when the
 * capability set contains RFContinuousWaveTimedExtended.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class PlayContinuousWaveToneCommand : IPlayContinuousWaveToneCommand, ICapabilityDependentCommand
    {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte RadioStartConstantWaveSubCommandCode = 0x05;

        [NeedsDependency, SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Not owned by this type")]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void PlayContinuousWaveTone(int durationInMs)
        {
            // 16,560,000 ms is 4.6 hours (4.6 × 3,600,000). It fits in 24 bits, whose largest
            // value is 16,777,215.
            if (durationInMs > 16560000)
            {
                throw new ArgumentOutOfRangeException(nameof(durationInMs), durationInMs, "Duration has to be less than or equal to 4.6 hours");
            }

            _logger.Debug("Start Continuous Wave Tone");

            byte[] commandData =
                new byte[]
                {
                    RadioSlaveCommandCode, RadioStartConstantWaveSubCommandCode
                }.Concat(durationInMs.To24BitBigEndianInt());

            // Unlike most commands in this namespace, this one passes false as the executor's
            // second argument.
            _slaveCommandExecutor.ExecuteSlaveCommand(commandData, false);
        }

        public bool IsCommandAvailableForCapabilities([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This isn't a public method"), NotNull] HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RFContinuousWaveTimedExtended);
        }
    }
}
