/*
 * Computes a checksum over a byte range of a device file. The injected factory builds the command
 * from the five arguments, and the injected processor executes it and yields the ushort result.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckV1 instead.", false)]
    public class AfsCheckCommand : IAfsCheckCommand
    {
        /// <summary>
        /// No constructor sets these fields. Both must be supplied through [NeedsDependency] before
        /// any call, or the members fail on null.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private readonly IAfsCheckCommandFactory _commandFactory;

        public async Task<ushort> ReadChecksumAsync(int fileId, FileType fileType, bool readActivePartition, int byteOffset, int byteCount)
        {
            var piccoloCommand = _commandFactory.CreateCommand(fileId, fileType, readActivePartition, byteOffset, byteCount);

            return await _commandProcessor.ExecuteCommandAsync(piccoloCommand).ConfigureAwait(false);
        }

        /// <summary>
        /// Command code and capability bit come from the factory, so this class holds no identity
        /// of its own to keep in sync.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;
    }
}
