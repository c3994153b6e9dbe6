/*
 * Stops tone playback by building a parameterless command from the injected factory and awaiting
 * the injected processor on it.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopToneV1 instead.", false)]
    public class AudioStopToneCommand : IAudioStopToneCommand
    {
        /// <summary>
        /// Set through [NeedsDependency], not by a constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStopToneCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task StopToneAsync()
        {
            var audioStopToneCommand = _commandFactory.CreateCommand();

            // Any result from the processor is discarded, so callers learn only of completion or
            // failure.
            await _commandProcessor.ExecuteCommandAsync(audioStopToneCommand).ConfigureAwait(false);
        }
    }
}
