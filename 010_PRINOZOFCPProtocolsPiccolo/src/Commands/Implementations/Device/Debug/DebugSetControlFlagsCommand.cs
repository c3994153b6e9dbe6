/*
 * Writes debug control flags to the device. The two caller arguments go into a factory-built
 * command, which the processor executes, and the method finishes when execution does.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.SetControlFlagsV1 instead.", false)]
    public class DebugSetControlFlagsCommand : IDebugSetControlFlagsCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugSetControlFlagsCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task SetControlFlagsAsync(bool setCommandFlagsToOne, DebugControlFlags controlFlags)
        {
            // Unlike the audio control-flag command, nothing is logged here. Both arguments go to
            // the factory unchanged, and setCommandFlagsToOne is given no meaning in this class.
            var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
