/*
 * Clears all bond keys on the device's radio side by having the factory build one command and
 * handing it to the command processor. Both collaborators come through the constructor, and
 * CommandCode and CapabilityBitIndex are read from the factory on each access, so this class holds
 * no protocol values of its own.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    ///<inheritdoc cref="IRadioFrequencyClearBondKeysCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ClearBondKeysV1 instead.")]
    public class RadioFrequencyClearBondKeysCommand : IRadioFrequencyClearBondKeysCommand
    {
        /// <summary>
        /// Builds the command and is the only source of the code and capability index this class
        /// reports.
        /// </summary>
        private readonly IRadioFrequencyClearBondKeysCommandFactory _commandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public RadioFrequencyClearBondKeysCommand(IPiccoloCommandProcessor commandProcessor, IRadioFrequencyClearBondKeysCommandFactory commandFactory)
        {
            // Stores whatever ThrowIfNull returns for each argument, passing nameof so the helper
            // can identify the parameter it received.
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
        }

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        ///<inheritdoc cref="IRadioFrequencyClearBondKeysCommand.ClearAllBondKeysAsync" />
        public Task ClearAllBondKeysAsync()
        {
            var command = _commandFactory.CreateCommandToClearAllBondKeys();
            // The processor's task is returned without await, so an exception thrown by the
            // factory call reaches the caller synchronously rather than inside the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
