/*
 * Reads numRecords new-battery log records from a signed start index, either awaited directly or
 * through a command object.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadNewBatteryLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadNewBatteryLogV1BaseResponse> ReadNewBatteryLogAsync(short index, ushort numRecords);
        IPiccoloCommand<IAfsReadNewBatteryLogV1BaseResponse> CreateCommand(short index, ushort numRecords);
    }
}
