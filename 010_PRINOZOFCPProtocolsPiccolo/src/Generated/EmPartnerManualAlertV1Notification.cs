/*
 * Builds, checks and parses a header-only notification made of group byte 12, SubcmdId 7 and a
 * length byte of 0, with no payload written by ToBytes. The constructor runs FromBytes to check
 * the header and split off any trailing bytes. It then keeps only the bytes this notification
 * consumed, which GetBytes returns. The two CanDeserialize overloads are the checks a caller can
 * run first: one against an already decoded event notification and one against raw bytes.
 * FromBytes itself does no count check and reads the first three bytes directly by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmPartnerManualAlertV1Notification : IEmPartnerManualAlertV1Notification
    {
        /// <summary>
        /// This notification sends that the Remote Manual Alert function has been triggered by its Partner device. 
        /// 
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;
        public static byte SubcmdId { get; } = 7;
        public byte Length { get; }
        private readonly IReadOnlyList<byte> _rawBytes;

        public EmPartnerManualAlertV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // remainingBytes.Offset is used as the consumed byte count, which holds only if the
            // slice's offset is measured from the start of rawBytes. For [12, 7, 0, A, B] the
            // remainder starts at index 3 and holds two bytes, and _rawBytes becomes a copy of
            // [12, 7, 0]. When nothing remains, rawBytes is kept as passed.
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
            // Everything after the 3-byte header plus length payload bytes is returned as the
            // remainder. A count at or below length + 3 yields the shared empty array.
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
            var builder = new StringBuilder($"{nameof(EmPartnerManualAlertV1Notification)}(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
