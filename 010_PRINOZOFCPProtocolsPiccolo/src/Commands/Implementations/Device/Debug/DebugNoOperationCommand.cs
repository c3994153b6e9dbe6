/*
 * Sends a debug no-operation command. The factory builds it, the processor executes it, and the
 * method completes when execution does, with no result.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.NoOpV1 instead.", false)]
    public class DebugNoOperationCommand : IDebugNoOperationCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugNoOperationCommandFactory _commandFactory;

        /// <summary>
        /// Both properties forward to the factory on every read.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task RunDebugNoOperationCommandAsync()
        {
            // The factory needs no arguments here. ConfigureAwait(false) avoids resuming on the
            // caller's synchronization context.
            var command = _commandFactory.CreateCommand();
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
