/*
 * Builds sub-command 8 of the event-notification device commands, which sends one event group id
 * and gets back a set of integers decoded by
 * ExtendedPacketizationPiccoloCommandReturningSetOfInts.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetSubscriptionsV1 instead.")]
    public class EventNotificationServiceReadSubscriptionsCommandFactory : DeviceSubCommandFactory,
                                                                           IEventNotificationServiceReadSubscriptionsCommandFactory
    {
        public override byte CommandCode { get; } = 8;

        public override int CapabilityBitIndex { get; } = 8;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        public IPiccoloCommand<ISet<int>> CreateCommand(PiccoloEventGroupId eventGroupId)
        {
            // AllEventsAllGroups is refused up front, so only a single group's id is ever encoded.
            if (eventGroupId == PiccoloEventGroupId.AllEventsAllGroups)
            {
                throw new ArgumentException("The input PiccoloEventGroupId.AllEventsAllGroups is not supported for this command.");
            }

            // The leading 2 equals the number of bytes after it, the reserved 0 and the group id;
            // the id goes in as its byte cast.
            var inputBytes = new List<byte>
                                 {
                                     2,
                                     0, // Reserved
                                     (byte) eventGroupId
                                 };

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                                                                             GetSubCommandBytes(inputBytes),
                                                                             false);
        }
    }
}
