/*
 * Creates the event-notification command that subscribes to or unsubscribes from a group of event
 * codes, returning a command with no response payload. CreateCommand packs a length byte, a
 * subscribe flag, the group ID and the event-code bitmap. If a logger was injected, it then logs a
 * readable description built by StringifySubscriptionCommandLogMessage.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to subscribe or unsubscribe to event notifications.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
    public class SubscribeToEventNotificationsCommandFactory : DeviceSubCommandFactory,
        ISubscribeToEventNotificationsCommandFactory
    {
        /// <summary>
        /// Counts the bytes after it: the subscribe flag, the group ID and the 4-byte uint bitmap.
        /// </summary>
        private const byte CommandLengthInBytes = 6;

        /// <summary>
        /// Filled in through the dependency attribute and may be null, hence the null-conditional
        /// call below.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public override byte CommandCode => 5;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 5;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            bool subscribe,
            PiccoloEventGroupId eventGroupId,
            uint eventCodesBitmap)
        {
            // The bitmap is little-endian, unlike the big-endian fields of the firmware-upgrade
            // commands. The group ID is cut to one byte. Subscribing to group g with bitmap 5
            // gives 06 01 g 05 00 00 00.
            var commandData = new byte[] { CommandLengthInBytes, (byte)(subscribe ? 1 : 0), (byte)eventGroupId }
                .Concat(eventCodesBitmap.ToLittleEndianBytes());

            // The message is passed as a delegate, so the hex dump and the name lookups run only
            // if the logger invokes it.
            _logger?.Debug(() => StringifySubscriptionCommandLogMessage(
                commandData,
                subscribe,
                eventGroupId,
                eventCodesBitmap));

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(commandData));
        }

        private string StringifySubscriptionCommandLogMessage(
            byte[] commandBytes,
            bool subscriptionControl,
            PiccoloEventGroupId eventGroupId,
            uint eventCodesBitmap)
        {
            var sb = new global::System.Text.StringBuilder();
            sb.AppendLine($"Creating subscribe to events command: {commandBytes.ToHexString()}.");
            // For a group value with no enum member, Enum.GetName returns null, which concatenates
            // as empty text.
            sb.AppendLine((subscriptionControl ? "Subscribing" : "Unsubscribing") +
                                                 " to event group ID " + Enum.GetName(typeof(PiccoloEventGroupId), eventGroupId) +
                                          " for event codes: ");

            // The all-groups value needs no bitmap decoding, so the log gives no individual code
            // names.
            if (eventGroupId == PiccoloEventGroupId.AllEventsAllGroups)
            {
                sb.Append("All");
                return sb.ToString();
            }

            // Maps the bitmap onto the group's event-code enum. A null result means the group has
            // no such mapping, and the raw number is logged instead.
            var eventCodeBits = eventGroupId.GetEventCodeBitmapEnumForGroupIdAndValue(eventCodesBitmap);
            if (eventCodeBits == null)
            {
                sb.Append($"Undefined event code bitmap: {eventCodesBitmap}");
                return sb.ToString();
            }

            // Lists the decoded event-code names, separated by commas.
            sb.Append(string.Join(",", eventCodeBits));
            return sb.ToString();
        }
    }
}
