/*
 * Sets which boot partition the device treats as active by passing a BootPartition to the factory
 * and executing the resulting command. Nothing is returned besides completion.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc cref="ISystemSetActivePartitionCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetBootPartitionV1 instead.")]
    public class SystemSetActivePartitionCommand : ISystemSetActivePartitionCommand
    {
        #region Private Fields

        /// <summary>
        /// Never assigned in this class; they must be set externally, since every member
        /// dereferences them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemSetActivePartitionCommandFactory _commandFactory;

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

        /// <inheritdoc cref="ISystemSetActivePartitionCommand.SetActivePartitionAsync" />
        public async Task SetActivePartitionAsync(BootPartition partition)
        {
            // The partition value reaches the factory unchanged; this method does not check it
            // against the device's capabilities.
            var command = _commandFactory.CreateCommand(partition);
            // Awaited so that a factory exception is captured in the returned task instead of
            // being thrown synchronously.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
