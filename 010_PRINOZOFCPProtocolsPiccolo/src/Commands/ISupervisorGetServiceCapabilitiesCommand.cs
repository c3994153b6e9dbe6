/*
 * Command contract that asks the supervisor for the set of capability values of the service whose
 * id is given.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
    public interface ISupervisorGetServiceCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetServiceCapabilitiesAsync(int serviceIdToQuery);
    }
}
