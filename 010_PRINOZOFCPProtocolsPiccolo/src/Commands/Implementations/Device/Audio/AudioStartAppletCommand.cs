/*
 * Starts an audio applet chosen by the caller. The factory builds a command from an int applet id
 * and a byte argument, and the processor then executes it. The method finishes when execution
 * does.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAppletV1 instead.", false)]
    public class AudioStartAppletCommand : IAudioStartAppletCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartAppletCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task StartAppletAsync(int appletId, byte appletArgument)
        {
            // Neither value is range-checked here. The byte type alone limits appletArgument to 0
            // to 255, and appletId is passed on exactly as given.
            var command = _commandFactory.CreateCommand(appletId, appletArgument);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
