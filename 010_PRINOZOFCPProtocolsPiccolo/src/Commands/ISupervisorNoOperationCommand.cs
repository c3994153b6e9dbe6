/*
 * Command contract for the supervisor no-operation command; no arguments and no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.NoOpV1 instead.")]
    public interface ISupervisorNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunSupervisorNoOperationCommandAsync();
    }
}
