/*
 * Starts an audio stream chosen by AudStreamIds and returns an IssStartStopStreamReturnCodes
 * result instead of a null response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartStreamV1Command : IIsSupportedCommand
    {
        Task<IssStartStopStreamReturnCodes> StartStreamAsync(AudStreamIds streamId);
        IPiccoloCommand<IssStartStopStreamReturnCodes> CreateCommand(AudStreamIds streamId);
    }
}
