/*
 * Contract for setting the event notification service wakeup period.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SetWakeupPeriodV1 instead.")]
    public interface IEventNotificationServiceSetWakeupPeriodCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The value is in minutes, so one hour is 60, not 3600 or 3600000.
        /// </summary>
        Task SetWakeupPeriodAsync(int wakeupPeriodInMinutes);
    }
}
