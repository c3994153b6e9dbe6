/*
 * Writes data into the log picked by LogFileIds, passing the record count and record size
 * separately from the bytes. Completion is the only result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsWriteLogV1Command : IIsSupportedCommand
    {
        Task WriteLogAsync(LogFileIds fileId, ushort numRecords, ushort recordSize, System.Collections.Generic.IReadOnlyList<byte> data);
        IPiccoloCommand<INullResponse> CreateCommand(LogFileIds fileId, ushort numRecords, ushort recordSize, System.Collections.Generic.IReadOnlyList<byte> data);
    }
}
