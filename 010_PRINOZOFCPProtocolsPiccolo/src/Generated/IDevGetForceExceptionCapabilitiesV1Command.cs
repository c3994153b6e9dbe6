/*
 * Declares reading the supported force-exception types as a set of integers, either awaited
 * directly or through a built command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetForceExceptionCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetForceExceptionCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
