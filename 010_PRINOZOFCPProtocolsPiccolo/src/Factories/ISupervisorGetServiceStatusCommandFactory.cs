/*
 * Builds a supervisor command that reads the status of the service named by an integer id,
 * returned as a PiccoloServiceStatus.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServiceStatusV1 instead.")]
    public interface ISupervisorGetServiceStatusCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<PiccoloServiceStatus> CreateCommand(int serviceIdToQuery);
    }
}
