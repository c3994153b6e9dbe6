/*
 * Declares stopping one audio stream selected by AudStreamIds. Both the async call and the command
 * factory yield an IssStartStopStreamReturnCodes result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStopStreamV1Command : IIsSupportedCommand
    {
        Task<IssStartStopStreamReturnCodes> StopStreamAsync(AudStreamIds streamId);

        IPiccoloCommand<IssStartStopStreamReturnCodes> CreateCommand(AudStreamIds streamId);
    }
}
