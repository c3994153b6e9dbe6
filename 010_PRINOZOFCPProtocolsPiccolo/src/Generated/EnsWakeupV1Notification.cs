#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Serializer and de-serializer for notification <em>EnsWakeupV1Notification</em>.
    /// </summary>
    /// <remarks>
    /// Indicates that the AID has woken up (e.g. from a timer or other event).
    /// </remarks>
    internal class EnsWakeupV1Notification : IEnsWakeupV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Logical constructor for this notification wrapping a piccolo event notification.
        /// </summary>
        /// <param name="rawBytes">The notification bytes.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="rawBytes"/> not used when de-serializing.
        /// </param>
        public EnsWakeupV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // Only the bytes belonging to this notification are kept; when others follow they are
            // copied into a new array sized to the offset where they begin.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);
        }

        /// <summary>
        /// Returns the total length of the notification (including 2 description bytes).
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Returns the notification as an array of bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Serializes the notification for <em>EnsWakeupV1Notification</em>
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> bytes = new();
            bytes.AddRange(((int)CmdId).ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            // The wakeup notification carries no payload, so its length byte is always zero.
            const byte length = 0;
            bytes.Add(length);
            return bytes;
        }

        /// <summary>
        /// De-serializes the notification for <em>EnsWakeupV1Notification</em>.
        /// </summary>
        /// <param name="bytes">The notification bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The caller must supply at least three bytes; CanDeserialize on the raw bytes checks
            // this first.
            if (bytes[0] != (byte)CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Byte 2 is the payload length; the notification spans three header bytes plus that
            // many, for example 3 bytes when the length is 0.
            byte length = bytes[2];
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// Returns <c>true</c> if the notification can be de-serialized, other <c>false</c>.
        /// </summary>
        /// <param name="notification">The <see cref="IPiccoloEventNotification"/> to evaluate.</param>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.ENS)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            // The event form needs at least one argument byte, the length, even though the payload
            // is empty.
            if (notification.ArgumentBytes.Count < 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns <c>true</c> if the notification can be de-serialized, other <c>false</c>.
        /// </summary>
        /// <param name="bytes">The notification bytes to evaluate.</param>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Three bytes are the minimum: command, subcommand and length.
            if (bytes.Count < 3)
            {
                return false;
            }
            if (bytes[0] != (byte)CmdId)
            {
                return false;
            }
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The notification as a human-readable string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new($"EnsWakeupV1Notification(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Command id (byte 0 of the notification, typically the first byte in the event bytes in an AID to DORMEREX/FAM message).
        /// </summary>
        /// <remarks>
        /// System and infrastructure events.
        /// </remarks>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.ENS;
        /// <summary>
        /// Subcommand id (the second byte in the notification, AKA the second byte in the AID to DORMEREX/FAM message event bytes).
        /// </summary>
        public static byte SubcmdId { get; } = 7;
    }
}
