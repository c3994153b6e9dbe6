/*
 * Compares 5-bit notification request IDs that wrap around at 32, deciding which of two IDs is
 * newer within a half-window of 16.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public static class MultimodalNotificationExtensions
    {
        // 5-bit request ID range: 0-31 with wraparound
        private const int MaxRequestId = 0x1F;
        private const int NotificationIdMask = MaxRequestId;
        private const int MaxLatency = (NotificationIdMask + 1) >> 1; // Half window size

        /// <summary>
        /// Takes the distance from the notification's ID forward to requestId, modulo 32, and
        /// returns true when that distance is 16 or more. For example, with notification 3 and
        /// request 30 the result is (30 + 32 − 3) &amp; 31 = 27, which is true. With notification
        /// 30 and request 3 it is 5, which is false. Equal IDs give 0, which is false.
        /// </summary>
        public static bool IsNewerThan(this IMultimodalNotification notification, int requestId)
        {
            notification.RequestId.ThrowIfOutOfBounds(nameof(notification.RequestId), 0, MaxRequestId);
            requestId.ThrowIfOutOfBounds(nameof(requestId), 0, MaxRequestId);

            int differenceInRequestIds = (requestId + NotificationIdMask + 1 - notification.RequestId) & NotificationIdMask;
            return differenceInRequestIds >= MaxLatency;
        }
    }
}
