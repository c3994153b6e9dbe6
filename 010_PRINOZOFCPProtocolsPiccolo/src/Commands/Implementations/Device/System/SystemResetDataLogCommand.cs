/*
 * Resets the device's data log by executing one parameterless command built by the factory. The
 * returned task completes when the processor's task completes and carries no result.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemResetDataLogCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetDataLogV1 instead.")]
    public class SystemResetDataLogCommand : ISystemResetDataLogCommand
    {
        #region Private Fields

        /// <summary>
        /// No constructor or method here assigns these readonly fields; they must be supplied
        /// externally through the [NeedsDependency] marker before use.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemResetDataLogCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemResetDataLogCommand.ResetDataLogAsync" />
        public async Task ResetDataLogAsync()
        {
            // Because the command takes no arguments, any log selection is fixed inside the
            // factory.
            var command = _commandFactory.CreateCommand();
            // Exceptions from either call surface through the returned task, since the method is
            // async.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
