using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Recognises and decodes event notifications by group ID and event ID. Each Try method returns
    /// false and clears its out values when the notification is of another kind.
    /// </summary>
    public static class PiccoloEventNotificationExtensions
    {
        /// <summary>
        /// Returns a read-only list of all of the bytes in the event notification (including the event's group ID and
        /// event ID).
        /// </summary>
        /// <remarks>
        /// This is mainly intended for logging event notifications.
        /// </remarks>
        /// <returns>A read-only list of all of the bytes in the event notification.</returns>
        public static IReadOnlyList<byte> GetBytes(this IPiccoloEventNotification notification)
        {
            // The group ID is narrowed to a byte, so the returned list is the group byte, then the
            // event byte, then the argument bytes.
            var bytes = new List<byte> { (byte)notification.GroupId, notification.EventId };
            bytes.AddRange(notification.ArgumentBytes);
            return bytes;
        }

        /// <summary>
        /// Attempts to decode the contents of the notification into a response as if it were a "Get Status"
        /// (<see cref="IAudGetStatusV1Response">Audio - Get Status V1</see>) response.
        /// </summary>
        /// <param name="notification">
        /// The event notification on which to operation.
        /// </param>
        /// <param name="response">
        /// If the notification is an Audio/Event One (status flags changed) notification, then <em>response</em> is set
        /// to the decoded response instance.  Otherwise (if the notification is not an Audio/Event One notification),
        /// then <em>response</em> is set to its default of <c>null</c> and this method returns <c>false</c>.
        /// </param>
        /// <returns>
        /// A value indicating if the notification was an Audio/Event One (status flags changed) one.  If the
        /// notification is an Audio/Event One notification, then this method returns <c>true</c> and the
        /// <em>response</em> will be set to the decoded instance of <see cref="IAudGetStatusV1Response"/>.
        /// Otherwise (the event notification is not an Audio/Event One notification), then this method returns
        /// <c>false</c> and the <em>response</em> will be set to its default of <c>null</c>.
        /// </returns>
        public static bool TryGetAudioStatusFlags(
            this IPiccoloEventNotification notification,
            out IAudGetStatusV1Response? response
        )
        {
            if (
                notification.GroupId == PiccoloEventGroupId.Audio
                && notification.EventId == (byte)Generated.AudioGroupEventCode.StatusChanged
            )
            {
                // The argument bytes are copied into a fresh array so the segment covers exactly
                // this notification's payload.
                response = new AudGetStatusV1Response(new ArraySegment<byte>(notification.ArgumentBytes.ToArray()), out var unMarshalledBytes);
                // Every payload byte must belong to the status response; trailing bytes are
                // rejected here rather than ignored.
                unMarshalledBytes.EnsureEntireResponseWasDecoded();
                return true;
            }

            response = null;
            return false;
        }

        /// <summary>
        /// Attempts to decode the contents of the notification into a status (<see cref="UserInterfaceStatusFlags"/>) as
        /// if it were a status read (<see cref="UserInterfaceReadStatusCommand"/>) response.
        /// </summary>
        /// <param name="notification">
        /// The event notification on which to operation.
        /// </param>
        /// <param name="flags">
        /// If the notification is a local UI (status flags changed) notification, then <em>flags</em> is set to the
        /// value of the flags in the status flags notification.  Otherwise (if the notification is not a local status
        /// flags changed notification), then <em>flags</em> is set to its default of
        /// <see cref="UserInterfaceStatusFlags.None"/> and this method returns <c>false</c>.
        /// </param>
        /// <returns>
        /// A value indicating if the notification was a local status flags changed one.  If the notification is a
        /// local status flags change notification, then this method returns <c>true</c> and the <em>flags</em> will be
        /// set to the status flags from the notification.  Otherwise (the event notification is not a local status
        /// flags change notification), then this method returns <c>false</c> and the <em>flags</em> will be set to
        /// <see cref="UserInterfaceStatusFlags.None"/>.
        /// </returns>
        public static bool TryGetUserInterfaceStatusFlags(this IPiccoloEventNotification notification, out UserInterfaceStatusFlags flags)
        {
            // Flags are set to None first so they hold None on every false return.
            flags = UserInterfaceStatusFlags.None;
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }

            if (notification.EventId != (byte)Generated.UIGroupEventCode.StatusChanged)
            {
                return false;
            }

            // A status-changed event carries the same payload as a status read response, so the
            // command factory's decoder is reused here.
            flags = UserInterfaceReadStatusCommandFactory.DecodeResponse(new ArraySegment<byte>(notification.ArgumentBytes.ToArray()), out var trailingBytes);
            // As with audio status, trailing bytes after the flags are rejected.
            trailingBytes.EnsureEntireResponseWasDecoded();
            return true;
        }

        /// <summary>
        /// Attempts to get the results for a long running feature's completed notification.
        /// </summary>
        /// <remarks>
        /// <para>This method should be used to determine which notifications are the expected feature "Completed"
        /// notifications.  There may be multiple stale notifications that should be discarded before it receives the
        /// expectedFeature notification.  Since Piccolo only actually sends the values for only the most recent
        /// notification to the host, it's not entirely safe to assume the last DO4 notification (returned from
        /// <see cref="BaseHostApplicationManager{TPiccoloFirmwareHostApplication}.DiscardOldNotificationsAsync">BaseHostApplicationManager.DiscardOldNotificationsAsync</see>)
        /// is the correct/expected one.</para>
        /// <para>Sample code to wait for a feature to emit a notification:</para>
        /// <code>
        /// private async Task ProcessDo4NotificationsUntilFeatureCompleted(RequestResponseLoggingProxyPiccoloCommandProcessor commandProcessor, CancellationToken cancellationToken)
        /// {
        ///     while (true)
        ///     {
        ///         cancellationToken.ThrowIfCancellationRequested();
        ///         var notification = await commandProcessor.WaitForEventNotificationAsync((int)EventDomainGroupId.Host, 0).ConfigureAwait(false);
        ///         if (notification.TryGetUserInterfaceFeatureCompletedState(UserInterfaceFeatureId.SelfTestOne, out var returnCode, out var requestId))
        ///         {
        ///             // This is the notification we were expecting
        ///             break;
        ///         }
        ///     }
        /// }
        /// </code>
        /// <para>Invoking this method is equivalent to checking that the notification is both (1) a "Feature
        /// Completed" notification with (2) the expected feature ID in the second argument.</para>
        /// </remarks>
        /// <param name="notification">The notification in which to search.</param>
        /// <param name="expectedFeature">The expected feature.</param>
        /// <param name="returnCode">
        /// Upon return, if the notification is a feature completed notification, <em>returnCode</em> contains the
        /// return code value from the notification bytes, e.g. indicating success or the type of error.
        /// </param>
        /// <param name="requestId">
        /// Upon return, if the notification is a feature completed notification, <em>requestId</em> contains the
        /// request ID value from the notification bytes.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the notification is a feature completed notification and the feature ID matches the
        /// expected one.  Otherwise, (the notification is not a feature completed notification or the feature ID does
        /// not match the expected one), then this method returns <c>false</c>.
        /// </returns>
        public static bool TryGetUserInterfaceFeatureCompletedState(
            this IPiccoloEventNotification notification,
            UserInterfaceFeatureId expectedFeature,
            out byte returnCode,
            out byte requestId
        )
        {
            // Both outs are zeroed first so they hold 0 on every false return.
            returnCode = 0;
            requestId = 0;

            // The group and event are checked before any argument byte is indexed.
            if (!notification.IsUserInterfaceFeatureCompletedEventNotification())
            {
                return false;
            }

            // We presume there are 5 `r1Count r1 r2 <this-and-next-byte> r3` bytes.
            // r1Count is set to the number of bytes after it (4 + number of user arguments [0] in this case).
            var argumentsCount = notification.ArgumentBytes.Count;
            // Assumed layout is length, return code, feature ID high, feature ID low, request ID.
            // Byte 0 must equal the count of bytes after it, so a 5-byte payload needs 0x04 there.
            // The count check comes first, so indexes 0 to 4 are always in range.
            if (
                (argumentsCount < 5)
                || (notification.ArgumentBytes[0] != argumentsCount - 1)
                || (notification.ArgumentBytes[2] != ((UInt16)expectedFeature).HighByte())
                || (notification.ArgumentBytes[3] != ((UInt16)expectedFeature).LowByte())
            )
            {
                // A length mismatch is treated the same as a different feature; both simply return
                // false.
                return false;
            }

            // Bytes 1 and 4 are read only after the length byte and the feature ID have matched.
            returnCode = notification.ArgumentBytes[1];
            requestId = notification.ArgumentBytes[4];
            return true;
        }

        /// <summary>
        /// Attempts to get the results for a long running feature's completed notification, given the
        /// <paramref name="expectedRequestId"/> number.
        /// </summary>
        /// <remarks>
        /// <para>Table <c>IUB-147-0311-PS - Table 16: Feature Completed (<see cref="PiccoloEventGroupId.UserInterface"/>
        /// 1<see cref="UIGroupEventCode.FeatureCompleted">0</see>)</c> indicates that the structure of
        /// the feature completed command has the following (big endian) fields:</para>
        /// <list type="number">
        /// <item>Length - One (1)-byte field that indicates the length of the event arguments bytes.</item>
        /// <item>Return Code - One (1)-byte field indicating the completion status.</item>
        /// <item>Feature ID - Two-byte identifier for the feature completed.</item>
        /// <item>Request ID - One (1)-byte identifier for the request.</item>
        /// </list>
        /// <para>This function will only return <c>true</c> if the request ID matches and thus is a response for the
        /// command as created by a specific command processor instance.</para>
        /// <para>Invoking this method is equivalent to checking that the notification is both (1) a "Feature
        /// Completed" notification with (2) the expected <c>request ID</c>.</para>
        /// <para>If the request matches, <em>returnCode</em> is set to the return code as described by
        /// <c>IUB-147-0311-PS - Section 3.3.5.1.1: Return Code Values</c> and this method returns <c>true</c> -
        /// presuming the command was completed, if <em>returnCode</em> is 0x00 (<see cref="LongRunningCommandReturnCode.Success"/>),
        /// then the command completed successfully.</para>
        /// <para>Otherwise (the request did not match), <em>returnCode</em> is set to 0x00 and this method returns
        /// <c>false</c>.</para>
        /// </remarks>
        /// <param name="notification">The notification in which to search.</param>
        /// <param name="expectedRequestId">The <see cref="PiccoloCommandProcessor.GetNextLongRunningCommandRequestId">
        /// command processor's request ID</see> for which we expect a notification: Only notification's with a matching
        /// request ID will cause this method to return <c>true</c> - all others will cause this method to return
        /// <c>false</c>.  For more information, see the <c>IUB-147-0311-PS - Table 16: Feature Completed</c>.</param>
        /// <param name="returnCode">
        /// Upon return, if the notification is a feature completed notification and the <em>requestId</em> matches,
        /// <em>returnCode</em> contains the return code value from the notification bytes.  Refer to
        /// <c>TFH-253-0311-PS - Section 3: Piccolo Command and Response Overview</c> for a list of possibly return
        /// codes.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the notification is a feature completed notification for the <em>expectedRequestId</em>
        /// request identifier.  Otherwise, (the notification is not a feature completed notification or the expected
        /// request identifier does not match the expected one), then this method returns <c>false</c>.
        /// </returns>
        public static bool TryGetUserInterfaceFeatureCompletedState(
            this IPiccoloEventNotification notification,
            int expectedRequestId,
            out byte returnCode
        )
        {
            // Request IDs are one byte on the wire, so values outside 0 to 255 are rejected
            // instead of silently truncated in the compare below.
            expectedRequestId.ThrowIfOutOfBounds(nameof(expectedRequestId), byte.MinValue, byte.MaxValue);

            // Zeroed first so returnCode holds 0 on every false return.
            returnCode = 0;

            if (!notification.IsUserInterfaceFeatureCompletedEventNotification())
            {
                return false;
            }

            // We presume there are 5 `r1Count r1 r2 <this-and-next-byte> r3` bytes.
            // r1Count is set to the number of bytes after it (4 + number of user arguments [0] in this case).
            var argumentsCount = notification.ArgumentBytes.Count;
            // Uses the same five-byte layout as the feature overload but matches on the request ID
            // in byte 4 instead, so the feature ID bytes are not checked.
            if (
                (argumentsCount < 5)
                || (notification.ArgumentBytes[0] != argumentsCount - 1)
                || (notification.ArgumentBytes[4] != (byte)expectedRequestId)
            )
            {
                return false;
            }

            // Byte 1 is read only after both the length byte and the request ID have matched.
            returnCode = notification.ArgumentBytes[1];
            return true;
        }

        /// <summary>
        /// Shared by both feature-completed overloads so they recognise the same group and event
        /// pair.
        /// </summary>
        private static bool IsUserInterfaceFeatureCompletedEventNotification(this IPiccoloEventNotification notification)
            => notification.GroupId == PiccoloEventGroupId.UserInterface
                && notification.EventId == (byte)Generated.UIGroupEventCode.FeatureCompleted;

        /// <summary>
        /// Attempts to decode the contents of the notification into a Local UI Event.
        /// </summary>
        /// <param name="notification">
        /// The event notification on which to operation.
        /// </param>
        /// <param name="localUiEvent">
        /// If the notification is a Local UI Event notification, then <em>localUiEvent</em> is set to the decoded event value.
        /// Otherwise (if the notification is not a Local UI Event notification), then <em>localUiEvent</em> is set to <c>null</c>
        /// and this method returns <c>false</c>.
        /// </param>
        /// <returns>
        /// A value indicating if the notification was a Local UI Event one.  If the notification is a Local UI Event notification,
        /// then this method returns <c>true</c> and the <em>localUiEvent</em> will be set to the event value.  Otherwise (the event
        /// notification is not a Local UI Event notification), then this method returns
        /// <c>false</c> and the <em>localUiEvent</em> will be set to <c>null</c>.
        /// </returns>
        public static bool TryGetUserInterfaceLocalUiEvent(this IPiccoloEventNotification notification, out LocalUiEvents? localUiEvent)
        {
            // Null by default so every false path leaves localUiEvent unset.
            localUiEvent = null;
            if (!notification.IsUserInterfaceLocalUiEventNotification())
            {
                return false;
            }
            // Exactly three argument bytes are accepted: a length byte equal to 2, then a two-byte
            // event value. Anything longer or shorter is rejected.
            if ((notification.ArgumentBytes.Count != 3) || (notification.ArgumentBytes[0] != 2))
            {
                return false;
            }

            // Bytes 1 and 2 are read as a big-endian UInt16, so 0x01 0x02 gives 0x0102 (258).
            int localUiEventUInt16 = notification.ArgumentBytes.GetUInt16(1, true);
            // Values that are not defined members of LocalUiEvents return false and leave
            // localUiEvent null instead of producing an unnamed enum value.
            if (Enum.IsDefined(typeof(LocalUiEvents), localUiEventUInt16))
            {
                localUiEvent = (LocalUiEvents)localUiEventUInt16;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to decode the contents of the notification into a response as if it were a "Receiver Get Status"
        /// (<see cref="IRicGetStatusV1Response">Receiver - Get Status V1</see>) response.
        /// </summary>
        /// <param name="notification">
        /// The event notification on which to operation.
        /// </param>
        /// <param name="response">
        /// If the notification is a Receiver/Event One (frequency error/index notification) notification, then
        /// <em>response</em> is set to the decoded response instance.  Otherwise (if the notification is not a
        /// Receiver/Event One notification), then <em>response</em> is set to its default of <c>null</c> and this
        /// method returns <c>false</c>.
        /// </param>
        /// <returns>
        /// A value indicating if the notification was a Receiver/Event One (frequency error/index notification) one.
        /// If the notification is a Receiver/Event One notification, then this method returns <c>true</c> and the
        /// <em>response</em> will be set to the decoded instance of <see cref="IRicGetStatusV1Response"/>.
        /// Otherwise (the event notification is not a Receiver/Event One notification), then this method returns
        /// <c>false</c> and the <em>response</em> will be set to its default of <c>null</c>.
        /// </returns>
        public static bool TryGetReceiverStatus(
            this IPiccoloEventNotification notification,
            out IRicGetStatusV1Response? response
        )
        {
            if (
                notification.GroupId == PiccoloEventGroupId.Receiver
                && notification.EventId == (int)Generated.RICGroupEventCode.StatusChanged
            )
            {
                // Unlike the other decoders, leftover bytes after the receiver status are
                // discarded without being checked.
                response = new RicGetStatusV1Response(new ArraySegment<byte>(notification.ArgumentBytes.ToArray(notification.ArgumentBytes.Count)), out _);
                return true;
            }

            response = null;
            return false;
        }

        /// <summary>
        /// Group and event check used by TryGetUserInterfaceLocalUiEvent before it reads any
        /// argument bytes.
        /// </summary>
        private static bool IsUserInterfaceLocalUiEventNotification(this IPiccoloEventNotification notification)
            => notification.GroupId == PiccoloEventGroupId.UserInterface
                && notification.EventId == (byte)Generated.UIGroupEventCode.LocalUiEvent;
    }
}
