/*
 * Command contract that reads the emergency management status as EmergencyManagementStatusFlags, a
 * byte whose bit 0 marks readiness.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetStatusV1 instead.")]
    public interface IEmergencyManagementReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<EmergencyManagementStatusFlags> ReadEmStatusAsync();
    }
}
