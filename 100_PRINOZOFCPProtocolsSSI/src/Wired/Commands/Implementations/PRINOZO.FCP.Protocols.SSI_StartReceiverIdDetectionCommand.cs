/*
 * Starts receiver id detection with the one-byte slave command 0x13 and no payload. It is
 * available only when the capability set contains StartReceiverId.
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
    public class StartReceiverIdDetectionCommand : IStartReceiverIdDetectionCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// This is static readonly rather than const, so the value is read at run time and is not
        /// copied into calling assemblies.
        /// </summary>
        public static readonly byte StartResistiveIdCommandCode = 0x13;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;

        public void StartReceiverIdDetection()
        {
            _executor.ExecuteSlaveCommand(new[] { StartResistiveIdCommandCode });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.StartReceiverId);
        }
    }
}
