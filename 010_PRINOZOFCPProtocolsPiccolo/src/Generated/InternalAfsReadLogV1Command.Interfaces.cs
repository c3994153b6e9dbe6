/*
 * Reads records from a log file chosen by id, starting at a signed 16-bit index, for a given
 * number of records. The response reports the records read, the record size, a major and a minor
 * byte, and the data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalAfsReadLogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The index is signed, unlike numRecords, so negative values can be passed.
        /// </summary>
        Task<IInternalAfsReadLogV1Response> ReadLogAsync(LogFileIds fileId, short index, ushort numRecords);

        IPiccoloCommand<IInternalAfsReadLogV1Response> CreateCommand(LogFileIds fileId, short index, ushort numRecords);
    }

    public interface IInternalAfsReadLogV1Response
    {
        ushort RecordsRead { get; }

        ushort RecordSize { get; }

        byte Major { get; }

        byte Minor { get; }

        IReadOnlyList<byte> Data { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
