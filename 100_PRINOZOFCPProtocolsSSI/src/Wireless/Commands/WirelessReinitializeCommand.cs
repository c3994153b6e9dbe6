/*
 * Asks the device to reinitialize by sending the slave command 0x22 followed by a preset index,
 * without waiting for a reply. The capability filter offers it only when Reinitialize is in the
 * device's capability set.
 */
using PRINOZO.Common.ComponentFramework;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public class WirelessReinitializeCommand : IReinitializeCommand, ICapabilityDependentCommand
    {
        public const byte ReinitSlaveCommandCode = 0x22;

        [NeedsDependency]
        private readonly Protocols.Commands.ICanExecuteSlaveCommand _connection;

        /// <summary>
        /// The default of 255 (byte.MaxValue) is sent unchanged. Nothing here gives that value a
        /// special meaning.
        /// </summary>
        public void Reinitialize(byte newPresetIndex = byte.MaxValue)
        {
            byte[] slaveCommand = { ReinitSlaveCommandCode, newPresetIndex };
            // No response is expected here, unlike the memory-copy commands.
            _connection.ExecuteSlaveCommand(slaveCommand, expectResponse: false);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.Reinitialize);
        }
    }
}
