/*
 * Sends a two-byte slave command that switches the wireless link between high and normal speed,
 * and is offered only when the device reports the iPhone high-speed capability.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Command for setting speed mode for the wireless connection.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wireless.Commands.ISetWirelessConnectionSpeedCommand" />
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.ICapabilityDependentCommand" />
    public class SetWirelessConnectionSpeedCommand : ISetWirelessConnectionSpeedCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The slave command executor
        /// </summary>
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;


        /// <inheritdoc />
        public void SetConnectionSpeed(bool highSpeed)
        {
            // The flag byte is 1 for high speed and 0 otherwise.
            byte speedFlag = (byte)(highSpeed ? 0x01 : 0x00);
            // The payload is code 0x21 followed by the flag, for example {0x21, 0x01} to request
            // high speed.
            _slaveCommandExecutor.ExecuteSlaveCommand(new byte[] { 0x21, speedFlag });
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // This is gated on StartIPhoneHighSpeedMode, not on the StartHighSpeedMode capability
            // used by the reset command.
            return capabilities.Contains(Capability.StartIPhoneHighSpeedMode);
        }
    }
}
