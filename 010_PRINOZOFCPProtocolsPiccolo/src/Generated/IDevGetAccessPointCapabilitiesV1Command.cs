/*
 * Declares reading the supported access points as a set of integers, either awaited directly or
 * through a built command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetAccessPointCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetAccessPointCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
