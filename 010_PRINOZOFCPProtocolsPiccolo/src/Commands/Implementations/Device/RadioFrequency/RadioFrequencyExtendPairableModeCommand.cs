/*
 * Extends the radio's pairable mode by sending one factory-built command without parameters
 * through the command processor. Both fields carry [NeedsDependency] and no constructor assigns
 * them.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency
{
    ///<inheritdoc cref="IRadioFrequencyExtendPariableModeCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ExtendPairableModeV1 instead.")]
    public class RadioFrequencyExtendPairableModeCommand : IRadioFrequencyExtendPariableModeCommand
    {
        /// <summary>
        /// No code in this class assigns these readonly fields, so they must be filled from outside
        /// before any member runs, since every member dereferences them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IRadioFrequencyExtendPariableModeCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="IRadioFrequencyExtendPariableModeCommand.ExtendPairableModeAsync" />
        public async Task ExtendPairableModeAsync()
        {
            var command = _commandFactory.CreateCommand();
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // captured context; the method completes when the processor's task does.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
