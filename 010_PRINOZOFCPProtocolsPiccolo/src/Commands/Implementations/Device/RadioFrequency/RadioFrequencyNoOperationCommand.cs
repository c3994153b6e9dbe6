/*
 * Sends a radio no-operation command to the device: the factory creates a parameterless command
 * and the processor executes it. No result is returned, so the returned task reports only
 * completion or failure.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencyNoOperationCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.NoOpV1 instead.")]
    public class RadioFrequencyNoOperationCommand : IRadioFrequencyNoOperationCommand
    {
        #region Private Fields

        /// <summary>
        /// Readonly and never assigned in this class; they depend on whatever fills
        /// [NeedsDependency] fields, and every member below dereferences one of them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IRadioFrequencyNoOperationCommandFactory _commandFactory;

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

        /// <inheritdoc cref="IRadioFrequencyNoOperationCommand.RunRadioFrequencyNoOperationCommandAsync" />
        public async Task RunRadioFrequencyNoOperationCommandAsync()
        {
            var command = _commandFactory.CreateCommand();
            // Awaiting inside an async method means an exception from CreateCommand is captured in
            // the returned task instead of being thrown at the call.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
