using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// An <see cref="IRssiTestCommand"/> implementation that can be run on both FEM and HIAs.
    /// </summary>
    public class RssiTestCommand : IRssiTestCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The command code of the parent slave command.
        /// </summary>
        private const byte RadioSlaveCommandCode = 0x19;

        /// <summary>
        /// The command code for 'RSSI Test' sub command.
        /// </summary>
        private const byte RadioRssiTestSubCommandCode = 0x01;

        #region IRssiTestCommand

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public void RunRssiTest()
        {
            _logger.Debug($"Running RSSI Test");
            // The second argument is false here, whereas most other slave commands in this folder
            // pass true.
            _slaveCommandExecutor.ExecuteSlaveCommand(new byte[]
            {
                RadioSlaveCommandCode,
                RadioRssiTestSubCommandCode
            }, false);
        }

        #endregion

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.RFMfgTest);
    }
}
