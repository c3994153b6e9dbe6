/*
 * Writes data into a device file at byteOffset. The arguments go to the injected factory, and the
 * resulting command is executed by the injected processor, whose INullResponse is returned.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteV1 instead.", false)]
    public class AfsWriteCommand : IAfsWriteCommand
    {
        /// <summary>
        /// Injected via [NeedsDependency]; no constructor sets it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAfsWriteCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<INullResponse> WriteFileAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, IEnumerable<byte> data)
        {
            // The data sequence is not enumerated here, so a lazy sequence runs only when the
            // factory reads it. The readActivePartition flag is forwarded as is.
            var writeCommand = _commandFactory.CreateCommand(fileId, fileType, readActivePartition, byteOffset, data);

            return await _commandProcessor.ExecuteCommandAsync(writeCommand).ConfigureAwait(false);
        }
    }
}
