/*
 * Reads numRecords wireless performance records from a signed start index, either awaited or
 * wrapped as an IPiccoloCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadWirelessPerformanceLogV1Command : IIsSupportedCommand
    {
        Task<IAfsReadWirelessPerformanceLogV1BaseResponse> ReadWirelessPerformanceLogAsync(short index, ushort numRecords);
        IPiccoloCommand<IAfsReadWirelessPerformanceLogV1BaseResponse> CreateCommand(short index, ushort numRecords);
    }
}
