/*
 * Declares an obsolete factory contract for a command that sets the wakeup period, given as a
 * single int in minutes.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SetWakeupPeriodV1 instead.")]
    public interface IEventNotificationServiceSetWakeupPeriodCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(  int  wakeupPeriodInMinutes);
    }
}
