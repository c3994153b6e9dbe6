/*
 * Reads numberOfRecords log records from a device file, starting at recordIndex, and returns them
 * as AfsLogRecords. The command is built by the injected factory and executed by the injected
 * processor.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadLogV1 instead.", false)]
    public class AfsReadLogCommand : IAfsReadLogCommand
    {
        /// <summary>
        /// Supplied through [NeedsDependency]; no constructor sets it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] 
        private readonly IAfsReadLogCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task<AfsLogRecords> ReadLogAsync(int fileId, FileType fileType, int recordIndex, int numberOfRecords)
        {
            var readCommand = _commandFactory.CreateCommand(fileId, fileType, recordIndex, numberOfRecords);
            // The task is passed back as is. Records are addressed by index and count here, not by
            // byte offset as in AfsReadCommand.
            return _commandProcessor.ExecuteCommandAsync(readCommand);
        }
    }
}
