/*
 * Contract for reading which events the device reports as supported. The result is a set of
 * integer event codes, so each code appears at most once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetEventCapabilitiesV1 instead.")]
    public interface IEventNotificationServiceReadEventCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadEventCapabilitiesAsync();
    }
}
