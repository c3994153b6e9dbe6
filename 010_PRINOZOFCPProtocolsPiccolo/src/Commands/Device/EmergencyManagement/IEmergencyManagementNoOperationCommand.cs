/*
 * Command contract for the emergency management no-operation command, taking no arguments and
 * returning no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.NoOpV1 instead.")]
    public interface IEmergencyManagementNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunEmNoOperationCommandAsync();
    }
}
