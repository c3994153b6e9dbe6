/*
 * Contract for reading which event codes in one event group currently have an active subscription.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetSubscriptionsV1 instead.")]
    public interface IEventNotificationServiceReadSubscriptionsCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// This method lacks the Async suffix its neighbours use, but it still returns a Task that
        /// callers must await.
        /// </summary>
        Task<ISet<int>> ReadActiveEventSubscriptions(PiccoloEventGroupId eventGroupId);
    }
}
