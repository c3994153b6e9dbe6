/*
 * Reads numRecords system event records from a signed start index, either awaited directly or
 * built as an IPiccoloCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadSystemEventLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadSystemEventLogV1BaseResponse> ReadSystemEventLogAsync(short index, ushort numRecords);
        IPiccoloCommand<IAfsReadSystemEventLogV1BaseResponse> CreateCommand(short index, ushort numRecords);
    }
}
