/*
 * Asks the device which command codes it supports. The command is built by the injected factory,
 * and the processor's result is returned as a set of ints.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetCapabilitiesV1 instead.", false)]
    public class ReadAudioCapabilitiesCommand : IReadAudioCapabilitiesCommand
    {
        /// <summary>
        /// Set through [NeedsDependency]; calls made before injection fail on null.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReadAudioCapabilitiesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            var readSupportedCommandCodesCommand = _commandFactory.CreateCommand();

            // Because the result is an ISet, each supported code appears once and membership
            // checks are direct.
            return await _commandProcessor.ExecuteCommandAsync(readSupportedCommandCodesCommand).ConfigureAwait(false);
        }
    }
}
