using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Command for resetting wireless connection, and setting it as high speed.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wireless.Commands.IResetWirelessConnectionAsHighSpeedCommand" />
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.ICapabilityDependentCommand" />
    public class ResetWirelessConnectionAsHighSpeedCommand : IResetWirelessConnectionAsHighSpeedCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The slave command code for starting the wireless connection mode as high speed.
        /// </summary>
        public const byte StartHighSpeedModeSlaveCommandCode = 0x20;
        /// <summary>
        /// The slave command executor
        /// </summary>
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommand;

        /// <summary>
        /// The device exchange connection
        /// </summary>
        [NeedsDependency]
        private readonly IBleDeviceConnection _connection;

        /// <inheritdoc />
        public void ResetConnectionAsHighSpeed()
        {
            // The device must be told to start high speed mode before the link is reset; if the
            // reset came first, the command could not be delivered on the old connection.
            _slaveCommand.ExecuteSlaveCommand(new byte[] { StartHighSpeedModeSlaveCommandCode });
            // The connection is re-established so that the new speed takes effect.
            _connection.ResetConnection();
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // Only offered to devices that report the StartHighSpeedMode capability.
            return capabilities.Contains(Capability.StartHighSpeedMode);
        }
    }
}
