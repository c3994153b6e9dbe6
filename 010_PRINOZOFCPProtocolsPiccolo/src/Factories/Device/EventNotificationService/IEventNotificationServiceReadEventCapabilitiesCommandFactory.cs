/*
 * Declares an obsolete factory contract for an argument-free command returning event capabilities
 * as an ISet<int>, so each value appears once.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetEventCapabilitiesV1 instead.")]
    public interface IEventNotificationServiceReadEventCapabilitiesCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
