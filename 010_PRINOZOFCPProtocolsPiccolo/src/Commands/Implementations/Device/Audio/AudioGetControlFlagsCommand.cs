/*
 * Reads the device's audio control flags. The factory builds a command typed to AudioControlFlags,
 * and the processor's task carrying that value is returned unchanged. Both dependency fields are
 * only read and never assigned here, so they must be supplied from outside before any member is
 * used.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetControlFlagsV1 instead.", false)]
    public class AudioGetControlFlagsCommand : IAudioGetControlFlagsCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioGetControlFlagsCommandFactory _commandFactory;

        /// <summary>
        /// Each read forwards to the factory, and nothing is cached in this class.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task<AudioControlFlags> GetAudioControlFlagsAsync()
        {
            // The method is not async, so an exception thrown while the command is built reaches
            // the caller directly instead of being stored in the returned task.
            IPiccoloCommand<AudioControlFlags> command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
