/*
 * Removes radio accessory associations on the device through one of two factory-built commands:
 * one picks the association by context index, the other targets the BLE remote control
 * association. Each public method builds its command and passes it straight to the processor. The
 * SupportsDeletingBleRemoteControlAccessoryAssociation flag is forwarded from the factory
 * unchanged and is not consulted by either method here.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    ///<inheritdoc cref="IRadioFrequencyDeleteAccessoryAssociationCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.DeleteAccessoryV1 instead.")]
    public class RadioFrequencyDeleteAccessoryAssociationCommand : IRadioFrequencyDeleteAccessoryAssociationCommand
    {
        /// <summary>
        /// Supplies both delete commands plus the code, capability index and BLE support flag
        /// exposed by this class.
        /// </summary>
        private readonly IRadioFrequencyDeleteAccessoryAssociationCommandFactory _commandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public RadioFrequencyDeleteAccessoryAssociationCommand(IPiccoloCommandProcessor commandProcessor, IRadioFrequencyDeleteAccessoryAssociationCommandFactory commandFactory)
        {
            // Keeps the values returned by ThrowIfNull, with nameof given so the helper can name
            // the argument; both fields are set before any member can use them.
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
        }

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc />
        public bool SupportsDeletingBleRemoteControlAccessoryAssociation
            => _commandFactory.SupportsDeletingBleRemoteControlAccessoryAssociation;

        ///<inheritdoc cref="IRadioFrequencyDeleteAccessoryAssociationCommand.DeleteAccessoryAssociationAsync" />
        public Task DeleteAccessoryAssociationAsync(int accessoryAssociationContextIndex)
        {
            // The context index goes to the factory unchanged; this method does no range or
            // existence check of its own.
            var command = _commandFactory.CreateCommandToDeleteAccessoryAssociationByContextIndex(accessoryAssociationContextIndex);
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc cref="IRadioFrequencyDeleteAccessoryAssociationCommand.DeleteBleRemoteControlAccessoryAssociationAsync" />
        public Task DeleteBleRemoteControlAccessoryAssociationAsync()
        {
            // Nothing here checks the BLE support flag first, so any gating is left to the factory
            // or the caller.
            var command = _commandFactory.CreateCommandToDeleteBleRemoteControlAccessoryAssociation();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
