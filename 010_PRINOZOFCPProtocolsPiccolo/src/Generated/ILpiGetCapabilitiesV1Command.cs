/*
 * Declares a capabilities query returning a set of integers, either awaited directly or built as a
 * command object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
