/*
 * Contract for turning subscriptions to one event group on or off. It is paired with a notifier
 * property that callers read notifications from.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
    public interface ISubscribeToEventNotificationsCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// One call covers both directions, selected by subscribe. eventGroupEventCodes is a 32-bit
        /// unsigned value scoped to eventGroupId.
        /// </summary>
        Task SubscribeToEventNotificationsAsync(
            bool subscribe,
            PiccoloEventGroupId eventGroupId,
            uint eventGroupEventCodes);

        /// <summary>
        /// Get-only, so callers can use the notifier but cannot replace it.
        /// </summary>
        IPiccoloEventNotificationServiceNotifier PiccoloEventNotifier
        {
            get;
        }
    }
}
