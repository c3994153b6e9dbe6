/*
 * Declares reading the supported QSpy object ids as a set of integers, either awaited directly or
 * through a built command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetQSpyObjectIdCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetQSpyObjectIdCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
