/*
 * Sets or clears system control flags on the device: a boolean choosing the direction and a
 * SystemControlFlags mask go to the factory, and the processor executes the resulting command.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemSetControlFlagsCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetControlFlagsV1b instead.")]
    public class SystemSetControlFlagsCommand : ISystemSetControlFlagsCommand
    {
        #region Private Fields

        /// <summary>
        /// Readonly and not assigned in this class, so both fields must be supplied externally
        /// before any member is called.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemSetControlFlagsCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemSetControlFlagsCommand.SetControlFlagsAsync" />
        public Task SetControlFlagsAsync(bool setCommandFlagsToOne, SystemControlFlags controlFlags)
        {
            // setCommandFlagsToOne and the flags mask are forwarded unchanged; how they are
            // combined into the command is decided by the factory.
            var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            // The task is returned without await, so a factory exception reaches the caller
            // synchronously rather than through the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion Public Methods
    }
}
