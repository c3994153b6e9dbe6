/*
 * Reads the set of supported audio applet numbers. The factory builds a command whose result is an
 * ISet of int, and the processor's task is returned directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetAppletsV1 instead.", false)]
    public class AudioReadSupportedAppletsCommand : IAudioReadSupportedAppletsCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAudioReadSupportedAppletsCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task<ISet<int>> ReadSupportedAppletsCommandAsync()
        {
            // The set comes straight from the processor and is neither copied nor checked here, so
            // an empty set reaches the caller unchanged. Because nothing is awaited, a
            // CreateCommand failure is thrown at the call.
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
