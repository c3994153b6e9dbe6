/*
 * Resets the device through one parameterless factory-built command that the processor executes.
 * ResetDeviceAsync does the work, RebootDeviceAsync forwards to it, and the synchronous
 * RebootDevice builds the same command.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemResetCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetV1 instead.")]
    public class SystemResetCommand : ISystemResetCommand
    {
        /// <summary>
        /// Both fields are marked [NeedsDependency] and never assigned here, so every member
        /// depends on their being set externally.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemResetCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="ISystemResetCommand.RebootDevice" />
        [Obsolete("RebootDevice() is now obsolete. Please use RebootDeviceAsync() instead.", true)]
        public void RebootDevice()
        {
            // RebootDevice is obsolete with error set to true, so code calling it through this
            // class's type does not compile; the asynchronous methods send the same command.
            var command = _commandFactory.CreateCommand();
            _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc cref="ISystemResetCommand.RebootDeviceAsync" />
        public Task RebootDeviceAsync()
            => ResetDeviceAsync();

        /// <inheritdoc cref="ISystemResetCommand.ResetDeviceAsync" />
        public async Task ResetDeviceAsync()
        {
            // Shared body for ResetDeviceAsync and RebootDeviceAsync; a factory exception is
            // captured in the returned task because the method is async.
            var command = _commandFactory.CreateCommand();
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
