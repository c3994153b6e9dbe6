/*
 * Stops an NFMI audio stream test; it takes no arguments and returns no data, with CreateCommand
 * typed to INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStopAudioStreamTestV1Command : IIsSupportedCommand
    {
        Task StopAudioStreamTestAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
