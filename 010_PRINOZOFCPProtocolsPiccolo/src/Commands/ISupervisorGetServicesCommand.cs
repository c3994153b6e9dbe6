/*
 * Command contract that returns the set of integer service identifiers the supervisor reports,
 * each listed once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServicesV1 instead.")]
    public interface ISupervisorGetServicesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetServicesAsync();
    }
}
