/*
 * Stops the audio stream test by sending sub-command 15 under parent command 38 with no payload.
 * It is the counterpart of sub-command 14, which starts the test. It is available only when the
 * capability set holds NfmiStopAudioStreamTest.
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
    public class StopAudioStreamTestCommand : IStopAudioStreamTestCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        public const byte NfmiParentCommandCode = 38;
        public const byte StopAudioStreamTestSubCommandCode = 15;

        public void StopAudioStreamTest()
        {
            _subCommandExecutor.ExecuteCommand(NfmiParentCommandCode, StopAudioStreamTestSubCommandCode);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStopAudioStreamTest);
        }
    }
}
