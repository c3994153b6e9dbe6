/*
 * Enables or disables one device subsystem, named by a DeviceCommandType, by building a command
 * from that subsystem and a flag and executing it through the processor.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemSetSubsystemCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetSubsystemV1 instead.")]
    public class SystemSetSubsystemCommand : ISystemSetSubsystemCommand
    {
        #region Private Fields

        /// <summary>
        /// Both fields carry [NeedsDependency] and are not assigned anywhere in this class; they
        /// must be set externally before use.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemSetSubsystemCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemSetSubsystemCommand.SetSubsystemAsync" />
        public async Task SetSubsystemAsync(DeviceCommandType subsystem, bool enable)
        {
            // The subsystem value and the enable flag are passed to the factory unchanged, so the
            // factory alone decides which subsystems are accepted.
            var command = _commandFactory.CreateCommand(subsystem, enable);
            // Awaiting the execution keeps factory exceptions inside the returned task, and
            // ConfigureAwait(false) avoids resuming on the caller's context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
