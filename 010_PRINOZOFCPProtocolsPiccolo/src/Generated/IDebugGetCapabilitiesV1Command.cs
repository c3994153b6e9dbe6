/*
 * Declares reading the debug capabilities as a set of integers, either awaited directly or through
 * a built command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
