/*
 * Declares a parameterless call to stop the audio indicator, plus a factory for the matching
 * INullResponse command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStopIndicatorV1Command : IIsSupportedCommand
    {
        Task StopIndicatorAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
