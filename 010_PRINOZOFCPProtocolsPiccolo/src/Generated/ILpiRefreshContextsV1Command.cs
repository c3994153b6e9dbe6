/*
 * Declares refreshes of all contexts or of a listed set keyed by byte indices, each either awaited
 * directly or built as a command with a null response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiRefreshContextsV1Command : IIsSupportedCommand
    {
        Task RefreshAllContextsAsync();

        IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand();

        Task RefreshContextsAsync(IReadOnlyList<byte> contextIndex);

        IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> contextIndex);
    }
}
