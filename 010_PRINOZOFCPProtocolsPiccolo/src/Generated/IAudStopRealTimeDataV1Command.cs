/*
 * Declares a parameterless call to stop audio real-time data, plus a factory for the matching
 * INullResponse command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStopRealTimeDataV1Command : IIsSupportedCommand
    {
        Task StopRealTimeDataAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
