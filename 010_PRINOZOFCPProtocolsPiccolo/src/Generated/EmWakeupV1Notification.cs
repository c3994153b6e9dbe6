/*
 * Builds, checks and parses a header-only notification with group byte 12 and SubcmdId 10,
 * carrying no payload in the bytes ToBytes writes. The constructor checks the header with
 * FromBytes, returns any bytes past the declared payload as remainingBytes, and keeps the consumed
 * prefix for GetBytes. CanDeserialize lets a caller test either a decoded event notification or
 * raw bytes before construction. This matters because FromBytes throws on a header mismatch and
 * reads indexes 0 to 2 unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmWakeupV1Notification : IEmWakeupV1Notification
    {
        /// <summary>
        /// This notificatio sends the Alert just received by the Rfid Interface to the manager device. 
        /// 
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;
        public static byte SubcmdId { get; } = 10;
        public byte Length { get; }
        private readonly IReadOnlyList<byte> _rawBytes;

        public EmWakeupV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // For [12, 10, 0] nothing remains and rawBytes is stored as given. For [12, 10, 0, X]
            // a three-byte copy is stored and X is handed back.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
        }
       
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(12.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            byte length = 0;
            bytes.Add(length);
            return bytes;
        }

        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 12) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            // A nonzero length byte is honoured here even though no payload is decoded: [12, 10,
            // 2, A, B, C] skips A and B and returns C as the remainder.
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.SliceArray(3 + length, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 1) return false;
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 3) return false;
            if (bytes[0] != 12) return false;
            if (bytes[1] != SubcmdId) return false;
            return true;
        }

        public override string ToString()
        {
            var builder = new StringBuilder($"{nameof(EmWakeupV1Notification)}(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
