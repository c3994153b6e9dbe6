/*
 * Builds, checks and parses the status-changed notification, whose single payload byte carries a
 * ready flag in bit 0. That byte follows a header of group byte 12, SubcmdId 1 and length 1. The
 * constructor decodes Ready through FromBytes, keeps only the bytes it consumed for GetBytes, and
 * passes any trailing bytes back to the caller. The raw-byte CanDeserialize demands four bytes,
 * enough for the header and the flag byte that FromBytes reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EmStatusChangedV1Notification : IEmStatusChangedV1Notification
    {
        /// <summary>
        /// This notification indicates whether emergency management function is ready. 
        /// 
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;
        public static byte SubcmdId { get; } = 1;
        public byte Length { get; }

        /// <summary>
        /// ready flag
        /// 
        /// </summary>
        public bool Ready { get; }
        private readonly IReadOnlyList<byte> _rawBytes;

        public EmStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var ready = FromBytes(rawBytes, out remainingBytes);
            // The consumed count is taken from remainingBytes.Offset. With [12, 1, 1, 0x01, X] it
            // is 4, so _rawBytes holds those four bytes, Ready is true and X is handed back.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Ready = ready;
        }
       
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public static IReadOnlyList<byte> ToBytes(bool ready)
        {
            // ready true gives [12, 1, 1, 0x01] and false gives [12, 1, 1, 0x00].
            var bytes = new List<byte>();
            bytes.AddRange(12.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            byte length = 1;
            bytes.Add(length);
            byte arguments = 0;
            if (ready) arguments |= 1 << 0;
            bytes.Add(arguments);
            return bytes;
        }

        public static bool FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 12) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            // A missing flag byte reads as not ready rather than throwing, while the header bytes
            // at indexes 0 to 2 are read without a count check.
            var ready = bytes.Count >= 4 && (bytes[3] & 0x01) != 0x00;
            // The remainder begins after the three header bytes plus the declared length, not
            // after the flag byte, so a length byte larger than 1 skips extra bytes.
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.SliceArray(3 + length, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return ready;
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 2) return false;
            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 4) return false;
            if (bytes[0] != 12) return false;
            if (bytes[1] != SubcmdId) return false;
            return true;
        }

        public override string ToString()
        {
            var builder = new StringBuilder($"{nameof(EmStatusChangedV1Notification)}(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append($", Ready: {Ready}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
