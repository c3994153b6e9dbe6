/*
 * Declares an obsolete factory contract for an argument-free event-notification no-operation
 * command whose result type is INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.NoOpV1 instead.")]
    public interface IEventNotificationServiceNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
