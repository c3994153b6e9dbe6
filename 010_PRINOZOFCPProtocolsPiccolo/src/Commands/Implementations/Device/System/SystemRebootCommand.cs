/*
 * Reboots the device into a chosen boot mode and partition by having the factory encode both
 * values into one command, which the processor executes. The task completes when that execution
 * finishes and carries no result.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemRebootCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.RebootV1 instead.")]
    public class SystemRebootCommand : ISystemRebootCommand
    {
        #region Private Fields

        /// <summary>
        /// Never assigned in this class; they must be supplied externally through [NeedsDependency]
        /// before RebootDeviceAsync or the properties are used.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemRebootCommandFactory _commandFactory;

        #endregion Private Fields

        #region Public Properties

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        #endregion Public Properties

        #region Public Methods

        /// <inheritdoc cref="ISystemRebootCommand.RebootDeviceAsync" />
        public async Task RebootDeviceAsync(BootMode bootMode, BootPartition bootPartition)
        {
            // Mode and partition are passed to the factory unchanged; which combinations are valid
            // is decided there, not here.
            var command = _commandFactory.CreateCommand(bootMode, bootPartition);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
