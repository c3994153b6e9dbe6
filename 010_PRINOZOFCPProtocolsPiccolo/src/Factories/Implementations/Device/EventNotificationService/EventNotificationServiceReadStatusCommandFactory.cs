/*
 * Builds the command that reads the event-notification service's status: sub-command 2 on the
 * Programming service, with no input bytes, and a private decoder that turns the reply into
 * EventNotificationServiceStatusFlags. The command calls DecodeResponse with the reply segment.
 * The decoder checks the leading length byte, takes the status from the byte after it, and hands
 * back whatever follows the length-prefixed block for later processing.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EventNotificationService;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EventNotificationService
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.GetStatusV1 instead.")]
    public class EventNotificationServiceReadStatusCommandFactory : DeviceSubCommandFactory,
                                                                    IEventNotificationServiceReadStatusCommandFactory
    {
        public override byte CommandCode { get; } = 2;

        public override int CapabilityBitIndex { get; } = 2;

        //
        // IEventNotificationServiceReadStatusCommandFactory implementation
        //

        public IPiccoloCommand<EventNotificationServiceStatusFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<EventNotificationServiceStatusFlags>(PiccoloServiceType.Programming,
                                                                                                GetSubCommandBytes(),
                                                                                                false,
                                                                                                DecodeResponse);
        }

        public CapabilityType CapabilityType { get; } = CapabilityType.EventNotificationService;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EventNotificationService;

        /// <summary>
        /// Reads a length-prefixed block: byte 0 counts the data bytes after it, and only byte 1
        /// becomes the flags, so any extra data bytes are consumed but ignored. Example: [02, 05,
        /// 09, 07] gives dataLength 2 and totalLength 3; the flags come from 05, 09 is dropped and
        /// remainingBytes is [07].
        /// </summary>
        private EventNotificationServiceStatusFlags DecodeResponse(ArraySegment<byte> responseFromAid,
                                                                   out ArraySegment<byte> remainingBytes)
        {
            // Viewing the segment as IReadOnlyList makes the indices below count from the
            // segment's own start; an empty segment throws ArgumentOutOfRangeException at the
            // first index, before any check.
            IReadOnlyList<byte> responseBytes = responseFromAid;

            // The response will be at least dataLength + 1 bytes
            var dataLength = responseBytes[0];
            // A zero length would leave no byte 1 to read, so it is rejected before indexing.
            if (dataLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                                                      "The aid returned an invalid length field in response to a command: " +
                                                      responseFromAid.ToHexString(" "));
            }

            var totalLength = dataLength + 1;
            // Guards the read of byte 1 and the Skip; a reply like [03, 05] fails here because 3
            // data bytes were announced but only 1 arrived.
            if (responseBytes.Count < totalLength)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                                                      "The aid returned insufficient data in response to a command: " +
                                                      responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(totalLength);
            return (EventNotificationServiceStatusFlags) responseBytes[1];
        }
    }
}
