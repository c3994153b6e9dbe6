/*
 * Stops a bit error rate test by sending sub-command 5 under parent command 38 with no payload,
 * paired with sub-command 4, which starts it. Availability requires the NfmiStopBerTest capability
 * in the given set.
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
    public class StopBitErrorRateTestCommand : IStopBitErrorRateTestCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        public const byte NfmiParentCommandCode = 38;
        public const byte StopBitErrorRateTestSubCommandCode = 5;

        public void StopBitErrorRateTest()
        {
            _subCommandExecutor.ExecuteCommand(NfmiParentCommandCode, StopBitErrorRateTestSubCommandCode);
        }
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStopBerTest);
        }
    }
}
