/*
 * Turns QSpy record output on or off for one record id. The factory builds the command from the
 * flag and the id, the processor executes it, and the method completes when that is done.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.FilterQSpyRecordV1 instead.", false)]
    public class DebugSetQSpyRecordFilterCommand : IDebugSetQSpyRecordFilterCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IDebugSetQSpyRecordFilterCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task SetQSpyRecordFilterAsync(bool enableTheRecords, int qSpyRecordId)
        {
            // Each call covers a single record id, so changing several records means one call per
            // id. The id is not range-checked here.
            var command = _commandFactory.CreateCommand(enableTheRecords, qSpyRecordId);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
