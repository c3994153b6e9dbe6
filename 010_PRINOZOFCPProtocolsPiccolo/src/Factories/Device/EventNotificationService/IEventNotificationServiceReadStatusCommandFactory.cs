/*
 * Declares an obsolete factory contract for an argument-free command whose result is
 * EventNotificationServiceStatusFlags, a type from the Implementations namespace.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetStatusV1 instead.")]
    public interface IEventNotificationServiceReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<EventNotificationServiceStatusFlags> CreateCommand();
    }
}
