/*
 * Reads numRecords image segment records from a signed index, either awaited directly or as a
 * command object with the same response type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadImageSegmentLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadImageSegmentLogV1BaseResponse> ReadImageSegmentLogAsync(short index, ushort numRecords);
        IPiccoloCommand<IAfsReadImageSegmentLogV1BaseResponse> CreateCommand(short index, ushort numRecords);
    }
}
