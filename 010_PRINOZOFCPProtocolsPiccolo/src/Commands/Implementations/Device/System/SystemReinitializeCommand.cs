/*
 * Reinitializes the device, optionally for a given memory index, by executing a factory-built
 * command through the processor. The parameterless overload calls the indexed one with 255, so
 * both overloads share one path to the factory and processor.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    ///<inheritdoc cref="ISystemReinitializeCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReinitV1 instead.")]
    public class SystemReinitializeCommand : ISystemReinitializeCommand
    {
        #region Private Fields

        /// <summary>
        /// Readonly fields with no assignment in this class; both must be set externally before
        /// either overload runs.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemReinitializeCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemReinitializeCommand.ReinitializeDeviceAsync" />
        public async Task ReinitializeDeviceAsync(int memoryIndex)
        {
            // The index reaches the factory unchanged; when the parameterless overload is used,
            // the value is 255.
            var command = _commandFactory.CreateCommand(memoryIndex);
            // ConfigureAwait(false) here and in the overload avoids resuming on the caller's
            // captured context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task ReinitializeDeviceAsync()
            => await ReinitializeDeviceAsync(255).ConfigureAwait(false);

        #endregion Public Methods
    }
}
