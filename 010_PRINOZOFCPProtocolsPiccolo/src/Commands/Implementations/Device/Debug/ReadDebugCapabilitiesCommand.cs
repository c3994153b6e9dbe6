/*
 * Reads the debug command codes the device supports. The factory builds the command, and the
 * processor's awaited set of int codes is returned. The processor and the factory are dependency
 * fields that are never assigned here, so they must be supplied from outside before use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    /// <summary>
    /// This command queries the device's debug commands capabilities.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetCapabilitiesV1 instead.", false)]
    public class ReadDebugCapabilitiesCommand : IReadDebugCapabilitiesCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IReadDebugCapabilitiesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The set comes from the processor without copying or checks, so an empty set reaches
            // the caller as is.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
