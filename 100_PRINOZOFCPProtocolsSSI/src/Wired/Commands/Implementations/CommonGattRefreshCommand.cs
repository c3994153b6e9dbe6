/*
 * Asks the device to refresh its GATT characteristics by executing the single-byte slave command
 * 0x1D, and is available only when the capability set includes WirelessRefresh.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonGattRefreshCommand : IGattRefreshCommand, ICapabilityDependentCommand
    {
        public static readonly byte RefreshWirelessInfoCommandCode = 0x1D;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _command;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void RefreshGattCharacteristicsFromAidMemory()
        {
            // The debug entry is written only after ExecuteSlaveCommand returns, so a call that
            // throws leaves no log line.
            _command.ExecuteSlaveCommand(new[] { RefreshWirelessInfoCommandCode }, true);
            _logger.Debug("Refresh GATT database");
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.WirelessRefresh);
        }
    }
}
