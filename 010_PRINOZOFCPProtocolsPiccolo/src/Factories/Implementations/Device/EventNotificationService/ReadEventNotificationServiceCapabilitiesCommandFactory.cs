/*
 * Builds the command that reads the event-notification service's capabilities: sub-command 1 on
 * the Programming service, no input bytes, reply decoded into a set of integers. It has the same
 * shape as EventNotificationServiceReadEventCapabilitiesCommandFactory and differs only in using
 * code 1 instead of 6.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetCapabilitiesV1 instead.")]
    public class ReadEventNotificationServiceCapabilitiesCommandFactory : DeviceSubCommandFactory,
                                                                          IReadEventNotificationServiceCapabilitiesCommandFactory
    {
        public override byte CommandCode { get; } = 1;

        public override int CapabilityBitIndex { get; } = 1;

        public CapabilityType CapabilityType { get; } = CapabilityType.EventNotificationService;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // A fresh command object per call; nothing is cached between calls.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                                                                             GetSubCommandBytes(),
                                                                             false);
        }
    }
}
