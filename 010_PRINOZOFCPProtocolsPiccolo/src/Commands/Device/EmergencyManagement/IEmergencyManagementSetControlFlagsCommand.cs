/*
 * Command contract that changes the emergency management flags in controlFlags, with
 * setCommandFlagsToOne selecting the direction; it returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.SetControlFlagsV1 instead.")]
    public interface IEmergencyManagementSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetEmControlFlagsAsync(bool setCommandFlagsToOne, EmergencyManagementControlFlags controlFlags);
    }
}
