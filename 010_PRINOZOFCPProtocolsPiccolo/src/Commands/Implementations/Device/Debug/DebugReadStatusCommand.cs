/*
 * Reads the debug status flags. The factory builds the command, and the processor's awaited
 * DebugStatusFlags result is returned.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetStatusV1 instead.", false)]
    public class DebugReadStatusCommand : IDebugReadStatusCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugReadStatusCommandFactory _commandFactory;

        /// <summary>
        /// These properties forward to the factory on each access.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<DebugStatusFlags> ReadDebugStatusCommandAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The method is async and awaits here, so failures from building or executing the
            // command reach the caller only through the task.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
