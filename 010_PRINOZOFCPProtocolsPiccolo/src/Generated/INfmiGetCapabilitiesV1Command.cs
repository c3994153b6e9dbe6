/*
 * A command that returns NFMI capabilities as a set of integers; CreateCommand yields an
 * IPiccoloCommand producing the same set type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetCapabilitiesAsync();
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
