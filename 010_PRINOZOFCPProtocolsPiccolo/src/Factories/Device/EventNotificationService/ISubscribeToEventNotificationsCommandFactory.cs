/*
 * Declares an obsolete factory contract for a command that subscribes or unsubscribes event codes
 * in one PiccoloEventGroupId. The codes come as a uint bitmap, which holds 32 bits per call.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
    public interface ISubscribeToEventNotificationsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(bool subscribe
                                                   , PiccoloEventGroupId eventGroupId
                                                   , uint eventCodesBitmap);
    }
}
