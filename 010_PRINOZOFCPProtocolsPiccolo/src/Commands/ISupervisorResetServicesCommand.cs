/*
 * Command contract that asks the supervisor to reset its services; it returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.ResetServicesV1 instead.")]
    public interface ISupervisorResetServicesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ResetServicesAsync();
    }
}
