/*
 * Writes audio control flags to the device. It logs the state of the two inhibit flags, then
 * builds a command from the caller's arguments and awaits the processor. Unlike its siblings, it
 * takes a logger through the constructor, while the processor and the factory still arrive through
 * dependency fields.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.SetControlFlagsV1 instead.", false)]
    public class AudioSetControlFlagsCommand : IAudioSetControlFlagsCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioSetControlFlagsCommandFactory _commandFactory;

        private readonly ICategorizedLogger _logger;

        public AudioSetControlFlagsCommand(ICategorizedLogger logger)
        {
            // A null logger is replaced with DiscardCategorizedLogger.Common, so _logger is never
            // null and the logging call below needs no check.
            _logger = logger ?? DiscardCategorizedLogger.Common;
        }

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task SetControlFlagsAsync(bool setCommandFlagsToOne, AudioControlFlags controlFlags)
        {
            // The entry is written before the command is built, so it appears even if building or
            // sending fails. HasFlag is true only when that bit is set in controlFlags.
            _logger.Info("Piccolo SetControlFlagsAsync set audio processing = {0}, inhibit audio output = {1}", controlFlags.HasFlag(AudioControlFlags.InhibitAudioProcessing), controlFlags.HasFlag(AudioControlFlags.InhibitAudioOutput));
            // setCommandFlagsToOne is passed through unchanged, and this class gives it no meaning
            // of its own.
            var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
