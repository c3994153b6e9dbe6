/*
 * Command contract for the event notification service no-operation command; it takes no arguments
 * and returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.NoOpV1 instead.")]
    public interface IEventNotificationServiceNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunEventNotificationServiceNoOperationCommandAsync();
    }
}
