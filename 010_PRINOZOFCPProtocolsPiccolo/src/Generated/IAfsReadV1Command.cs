/*
 * Reads length bytes at offset from the file given by the id and FileTypeIds, sending the
 * readActivePartition flag with the request.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadV1Command : IIsSupportedCommand
    {
        Task<byte[]> ReadAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
        IPiccoloCommand<byte[]> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length);
    }
}
