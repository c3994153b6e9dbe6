/*
 * Command contract that reads the status of one service by id, returned as PiccoloServiceStatus.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServiceStatusV1 instead.")]
    public interface ISupervisorGetServiceStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<PiccoloServiceStatus> GetServiceStatusAsync(int serviceIdToQuery);
    }
}
