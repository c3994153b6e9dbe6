/*
 * Declares an obsolete factory contract for a command returning the subscriptions of one
 * PiccoloEventGroupId as an ISet<int>, without duplicates.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetSubscriptionsV1 instead.")]
    public interface IEventNotificationServiceReadSubscriptionsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand( PiccoloEventGroupId eventGroupId);
    }
}
