/*
 * Command contract that enqueues one emergency management event on the device, with playIndicator
 * choosing whether an indicator is played; no result is returned.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.PostEventV1 instead.")]
    public interface IEmergencyManagementEnqueueEventCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task EnqueueEmergencyManagementEventAsync(EmergencyManagementEventCode eventCode, bool playIndicator);
    }
}
