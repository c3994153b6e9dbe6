/*
 * Reads the audio status flags. The factory builds a command typed to AudioStatusFlags, and the
 * processor's task carrying that result is handed back as is.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetStatusV1 instead.", false)]
    public class AudioReadStatusCommand : IAudioReadStatusCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioReadStatusCommandFactory _commandFactory;

        /// <summary>
        /// These values come from the factory on each access, so they stay in step with the command
        /// that CreateCommand builds.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task<AudioStatusFlags> ReadAudioStatusCommandAsync()
        {
            // No await is used, so a failure in CreateCommand is thrown to the caller
            // synchronously, not placed in the task.
            IPiccoloCommand<AudioStatusFlags> command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
