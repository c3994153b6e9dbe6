/*
 * Erases a device file's log by building the command through the injected factory and passing it
 * to the injected processor.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.EraseLogV1 instead.", false)]
    public class AfsEraseLogCommand : IAfsEraseLogCommand
    {
        /// <summary>
        /// Both fields rely on [NeedsDependency] injection; no constructor sets them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IAfsEraseLogCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task EraseLogAsync(int fileId, FileType fileType)
        {
            var eraseCommand = _commandFactory.CreateCommand(fileId, fileType);
            // The processor's task is returned directly rather than awaited, so this method adds
            // no async state machine and no ConfigureAwait.
            return _commandProcessor.ExecuteCommandAsync(eraseCommand);
        }
    }
}
