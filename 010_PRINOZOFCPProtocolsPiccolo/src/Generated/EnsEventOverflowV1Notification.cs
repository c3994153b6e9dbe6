/*
 * Builds, checks and parses a header-only notification in the ENS group, identified on the wire by
 * group byte 13 and SubcmdId 6. ToBytes writes a length of 0 and no payload. The constructor runs
 * FromBytes to check the header and cut off trailing bytes, keeping just the consumed prefix for
 * GetBytes. The decoded-notification CanDeserialize matches on the ENS group and event id 6. The
 * raw-byte overload needs three bytes so that FromBytes can read the header by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EnsEventOverflowV1Notification : IEnsEventOverflowV1Notification
    {
        /// <summary>
        /// This notification sen the coversation of events from the retail to Emergency managment
        /// The different events have a important priority value that should help to process them.
        /// All events are Volatile only discarded by the consumer and wiped out by AC off.
        /// 
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.ENS;
        public static byte SubcmdId { get; } = 6;
        public byte Length { get; }
        private readonly IReadOnlyList<byte> _rawBytes;

        public EnsEventOverflowV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // Copying happens only when bytes follow this notification. The copy length comes from
            // remainingBytes.Offset, for example 3 for a zero-length header followed by other
            // data.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
        }
       
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(13.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            byte length = 0;
            bytes.Add(length);
            return bytes;
        }

        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 13) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            // Input of [13, 6, 0] yields the shared empty array, and [13, 6, 0, A, B] yields a
            // two-byte remainder holding A and B.
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.SliceArray(3 + length, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.ENS) return false;
            if (notification.EventId != SubcmdId) return false;
            // At least one argument byte must be present for a match, so an event with no
            // arguments is rejected.
            if (notification.ArgumentBytes.Count < 1) return false;
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 3) return false;
            if (bytes[0] != 13) return false;
            if (bytes[1] != SubcmdId) return false;
            return true;
        }

        public override string ToString()
        {
            var builder = new StringBuilder($"{nameof(EnsEventOverflowV1Notification)}(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
