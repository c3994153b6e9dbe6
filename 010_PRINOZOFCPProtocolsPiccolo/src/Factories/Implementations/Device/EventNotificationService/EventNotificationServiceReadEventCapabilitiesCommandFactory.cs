/*
 * Builds the command that reads the event-notification service's event capabilities: sub-command 6
 * on the Programming service with no input bytes, its reply decoded into a set of integers by
 * ExtendedPacketizationPiccoloCommandReturningSetOfInts.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetEventCapabilitiesV1 instead.")]
    public class EventNotificationServiceReadEventCapabilitiesCommandFactory : DeviceSubCommandFactory,
                                                                               IEventNotificationServiceReadEventCapabilitiesCommandFactory
    {
        public override byte CommandCode { get; } = 6;

        /// <summary>
        /// Kept equal to CommandCode, as in every factory here whose two values are literals.
        /// </summary>
        public override int CapabilityBitIndex { get; } = 6;

        public CapabilityType CapabilityType { get; } = CapabilityType.EventNotificationService;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // Each call returns a new command object; the factory holds no state besides its fixed
            // codes.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                                                                             GetSubCommandBytes(),
                                                                             false);
        }
    }
}
