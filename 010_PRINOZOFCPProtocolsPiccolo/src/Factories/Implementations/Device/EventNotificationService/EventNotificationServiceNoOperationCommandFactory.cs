/*
 * Builds the event-notification no-operation command: a Programming-service command whose payload
 * is only the base class's sub-command bytes, with no input bytes, and whose reply is decoded as
 * INullResponse. CommandCode and CapabilityBitIndex have no initializer and no shown assignment,
 * so both read as 0.
 */
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.NoOpV1 instead.")]
    public class EventNotificationServiceNoOperationCommandFactory : DeviceSubCommandFactory,
                                                                     IEventNotificationServiceNoOperationCommandFactory
    {
        public override byte CommandCode { get; }

        public override int CapabilityBitIndex { get; }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // The third argument is false here, as in most factories of this group; only
            // ImuReadTestModeData, ImuSetControlFlags and ImuSetTestMode pass true.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(),
                                                                           false);
        }

        public CapabilityType CapabilityType { get; } = CapabilityType.EventNotificationService;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;
    }
}
