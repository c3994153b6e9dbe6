/*
 * Command contract that reads the emergency management control flags and returns them as one
 * EmergencyManagementControlFlags value.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetControlFlagsV1 instead.")]
    public interface IEmergencyManagementGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<EmergencyManagementControlFlags> GetEmControlFlagsAsync();
    }
}
