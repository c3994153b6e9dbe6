/*
 * Reads byteCount bytes from a device file, starting at byteOffset. All five arguments go to the
 * injected factory, and the built command goes to the injected processor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadV1 instead.", false)]
    public class AfsReadCommand : IAfsReadCommand
    {
        /// <summary>
        /// Supplied through [NeedsDependency]; calls made before injection fail on null.
        /// </summary>
        [NeedsDependency] 
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] 
        private readonly IAfsReadCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public Task<IReadOnlyList<byte>> ReadFileAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount)
        {
            var readCommand = _commandFactory.CreateCommand(fileId, fileType, readActivePartition, byteOffset, byteCount);
            // Offset and count are not range-checked here; any validation is left to the factory
            // and processor.
            return _commandProcessor.ExecuteCommandAsync(readCommand);
        }
    }
}
