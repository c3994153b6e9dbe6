/*
 * Sends the start-real-time-data command. It has no arguments, so the factory alone defines its
 * content. The processor executes it, and the method completes when execution completes.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartRealTimeDataV1 instead.", false)]
    public class AudioStartRealTimeDataCommand : IAudioStartRealTimeDataCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioStartRealTimeDataCommandFactory _commandFactory;

        /// <summary>
        /// These properties are read from the factory on each access.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task StartRealTimeDataAsync()
        {
            var command = _commandFactory.CreateCommand();
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
