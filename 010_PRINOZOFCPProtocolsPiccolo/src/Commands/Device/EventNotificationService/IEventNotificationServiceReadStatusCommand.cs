/*
 * Contract for reading the event notification service status as
 * EventNotificationServiceStatusFlags. That type lives in the implementations namespace, which is
 * why this contract imports it.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    /// <summary>
    /// The Obsolete attribute warns callers and names the replacement service method.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetStatusV1 instead.")]
    public interface IEventNotificationServiceReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<EventNotificationServiceStatusFlags> ReadEventNotificationServiceStatusAsync();
    }
}
