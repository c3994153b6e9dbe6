/*
 * Plays an indicator a given number of times. The count goes into a factory-built command, which
 * the processor executes, and the method finishes when execution does.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartIndicatorV1 instead.", false)]
    public class AudioStartIndicatorCommand : IAudioStartIndicatorCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartIndicatorCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task PlayDemoIndicatorAsync(int numberOfTimesToPlay)
        {
            // numberOfTimesToPlay is not checked here, so zero or negative counts reach the
            // factory unchanged.
            var command = _commandFactory.CreateCommand(numberOfTimesToPlay);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
