/*
 * Declares the virtual refresh, whose members and ushort index list match the V2 interface:
 * refresh all or selected contexts, either awaited or built as a null-response command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiRefreshContextsVirtualCommand : IIsSupportedCommand
    {
        Task RefreshAllContextsAsync();

        IPiccoloCommand<INullResponse> CreateRefreshAllContextsCommand();

        Task RefreshContextsAsync(IReadOnlyList<ushort> contextIndex);

        IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ushort> contextIndex);
    }
}
