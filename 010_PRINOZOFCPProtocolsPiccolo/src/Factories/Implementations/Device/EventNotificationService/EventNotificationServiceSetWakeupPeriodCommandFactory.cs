/*
 * Builds the event-notification command that sets a wakeup period in minutes: sub-command 7 with a
 * two-byte input, a count byte then the period, and a reply decoded as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SetWakeupPeriodV1 instead.")]
    public class EventNotificationServiceSetWakeupPeriodCommandFactory : DeviceSubCommandFactory,
                                                                         IEventNotificationServiceSetWakeupPeriodCommandFactory
    {
        public override byte CommandCode { get; } = 7;

        public override int CapabilityBitIndex { get; } = 7;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        public IPiccoloCommand<INullResponse> CreateCommand(int wakeupPeriodInMinutes)
        {
            // The bounds 0 and byte.MaxValue passed to ThrowIfOutOfBounds keep the later byte cast
            // from wrapping; 300, for instance, would otherwise go out as 44.
            wakeupPeriodInMinutes.ThrowIfOutOfBounds(nameof(wakeupPeriodInMinutes),
                                                     0,
                                                     byte.MaxValue);

            // The leading 1 equals the number of bytes that follow it.
            var inputBytes = new[]
                                 {
                                     (byte) 1,
                                     (byte) wakeupPeriodInMinutes
                                 };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(inputBytes),
                                                                           false);
        }
    }
}
