/*
 * Starts real-time data with no arguments and returns only completion.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartRealTimeDataV1Command : IIsSupportedCommand
    {
        Task StartRealTimeDataAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
