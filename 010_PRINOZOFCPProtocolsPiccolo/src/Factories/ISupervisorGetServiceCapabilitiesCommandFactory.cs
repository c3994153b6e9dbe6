/*
 * Builds a supervisor command that asks which capabilities a service has, given its id. The answer
 * is an ISet of ints with no duplicates.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
    public interface ISupervisorGetServiceCapabilitiesCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand(int serviceIdToQuery);
    }
}
