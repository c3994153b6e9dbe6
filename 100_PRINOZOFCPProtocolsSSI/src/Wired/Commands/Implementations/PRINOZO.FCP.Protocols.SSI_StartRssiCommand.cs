/*
 * Starts an RSSI test by sending sub-command 8 under parent command 38 with no payload, and the
 * sub-command executor builds and sends the frame. The capability check requires
 * NfmiStartRssiValuesCommand to be present in the given set.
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
    public class StartRssiCommand : IStartRssiCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        public const byte NfmiParentCommandCode = 38;
        public const byte StartRssiSubCommandCode = 8;

        public void StartRssiTest()
        {
            _subCommandExecutor.ExecuteCommand(NfmiParentCommandCode, StartRssiSubCommandCode);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStartRssiValuesCommand);
        }
    }
}
