/*
 * Reads a device file's attributes, taking the active partition or not according to
 * readActivePartition. The command is built by the injected factory and executed by the injected
 * processor.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetAttributesV1 instead.", false)]
    public class AfsGetAttributesCommand : IAfsGetAttributesCommand
    {
        /// <summary>
        /// Injected through [NeedsDependency]; nothing here assigns it, so calls made before
        /// injection fail on null.
        /// </summary>
        [NeedsDependency] 
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] 
        private readonly IAfsGetAttributesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<DeviceFileAttributes> GetFileAttributesAsync(int fileId, FileType fileType, bool readActivePartition)
        {
            var getFileAttributesCommand = _commandFactory.CreateCommand(fileId, fileType, readActivePartition);

            // The processor's result is returned unchanged as DeviceFileAttributes; no parsing
            // happens in this class.
            return await _commandProcessor.ExecuteCommandAsync(getFileAttributesCommand).ConfigureAwait(false);
        }
    }
}
