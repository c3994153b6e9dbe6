/*
 * Reads the radio control flags from the device by sending a factory-built command through the
 * processor and returning the processor's result as RadioControlFlags. The two dependency fields
 * have no assignment in this class.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencyGetControlFlagsCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetControlFlagsV2a instead.")]
    public class RadioFrequencyGetControlFlagsCommand : IRadioFrequencyGetControlFlagsCommand
    {
        #region Private Fields

        /// <summary>
        /// Both fields are marked [NeedsDependency] and never assigned here, so they must be set
        /// externally before CommandCode, CapabilityBitIndex or GetControlFlagsAsync is used.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IRadioFrequencyGetControlFlagsCommandFactory _commandFactory;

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

        /// <inheritdoc cref="IRadioFrequencyGetControlFlagsCommand.GetControlFlagsAsync" />
        public Task<RadioControlFlags> GetControlFlagsAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The flags are whatever the processor yields for this command; this class applies no
            // conversion, and the task is returned directly, so factory exceptions surface
            // synchronously.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion Public Methods
    }
}
