/*
 * Declares refreshes of all contexts or of a listed set keyed by ushort indices, wider than V1's
 * byte indices; each is awaited or built as a null-response command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiRefreshContextsV2Command : IIsSupportedCommand
    {
        Task RefreshAllContextsAsync();

        IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand();

        Task RefreshContextsAsync(IReadOnlyList<ushort> contextIndex);

        IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ushort> contextIndex);
    }
}
