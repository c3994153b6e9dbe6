/*
 * Command contract that returns the set of supervisor command codes the device reports as
 * supported.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
    public interface IReadSupervisorCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
