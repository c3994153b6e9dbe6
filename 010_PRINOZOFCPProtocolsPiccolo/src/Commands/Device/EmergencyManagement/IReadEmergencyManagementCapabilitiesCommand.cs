/*
 * Command contract that returns the set of emergency management command codes the device reports
 * as supported.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetCapabilitiesV1 instead.")]
    public interface IReadEmergencyManagementCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
