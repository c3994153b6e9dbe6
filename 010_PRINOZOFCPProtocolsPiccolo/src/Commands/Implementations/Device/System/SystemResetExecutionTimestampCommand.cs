/*
 * Resets the device's execution timestamp through one parameterless factory-built command.
 * ResetExecutionTimeoutAsync runs that command through the processor and returns no value.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemResetExecutionTimestampCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetTimestampV1 instead.")]
    public class SystemResetExecutionTimestampCommand : ISystemResetExecutionTimestampCommand
    {
        #region Private Fields

        /// <summary>
        /// Both fields are marked [NeedsDependency] and have no assignment in this class, so
        /// members fail on null until they are supplied externally.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemResetExecutionTimestampCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemResetExecutionTimestampCommand.ResetExecutionTimeoutAsync" />
        public async Task ResetExecutionTimeoutAsync()
        {
            // The method name says timeout while the type names a timestamp; both refer to this
            // one factory command.
            var command = _commandFactory.CreateCommand();
            // Awaiting with ConfigureAwait(false) completes the method when the processor does,
            // without resuming on the caller's context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
