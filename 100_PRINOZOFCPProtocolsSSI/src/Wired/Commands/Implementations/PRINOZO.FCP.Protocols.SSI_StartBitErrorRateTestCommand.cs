/*
 * Starts a bit error rate test by sending sub-command 4 under parent command 38 with no payload.
 * It reports availability only when the capability set contains NfmiStartBerTest. The start and
 * stop test commands in this folder share parent code 38, and only the sub-command code tells them
 * apart.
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
    public class StartBitErrorRateTestCommand : IStartBitErrorRateTestCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        public const byte NfmiParentCommandCode = 38;
        public const byte StartBitErrorRateTestSubCommandCode = 4;

        public void StartBitErrorRateTest()
        {
            _subCommandExecutor.ExecuteCommand(NfmiParentCommandCode, StartBitErrorRateTestSubCommandCode);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStartBerTest);
        }
    }
}
