/*
 * Writes bytes at an offset into the file given by the id and FileTypeIds. It uses the same
 * readActivePartition flag name as the read command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsWriteV1Command : IIsSupportedCommand
    {
        Task WriteAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, System.Collections.Generic.IReadOnlyList<byte> data);
        IPiccoloCommand<INullResponse> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, System.Collections.Generic.IReadOnlyList<byte> data);
    }
}
