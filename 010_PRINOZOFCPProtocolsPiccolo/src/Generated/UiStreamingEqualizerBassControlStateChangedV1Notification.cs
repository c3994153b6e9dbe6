/*
 * Parses, builds and recognises one fixed binary notification: byte 0 is 6, byte 1 the SubcmdId 9,
 * byte 2 a length, bytes 3–4 the object id 19, then a flags byte and a level byte. The constructor
 * runs FromBytes, keeps only this frame, and returns any trailing bytes through remainingBytes so
 * a caller can keep parsing a stream. ToBytes writes the same layout from values. The two
 * CanDeserialize overloads let a dispatcher test a raw buffer or a split notification before
 * constructing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiStreamingEqualizerBassControlStateChangedV1Notification : IUiStreamingEqualizerBassControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerBassControl;
        public UiStreamingEqualizerBassControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var flags, var level) = FromBytes(rawBytes, out remainingBytes);
            // When data is left over, the bytes ahead of remainingBytes' Offset are copied to a
            // new array, so GetBytes returns just this frame; otherwise the input list itself is
            // kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Flags = flags;
            Level = level;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, nameof (Flags), byte.MinValue, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof (Level), byte.MinValue, byte.MaxValue);
        }
        public byte Length { get; }
        public byte Flags { get; }
        public byte Level { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
        {
            var buffer = new List<byte>();
            // Example: ToBytes(0x01, 0x05) gives 06 09 04 00 13 01 05; 04 counts the bytes after
            // the length byte, and 00 13 is 19 in big-endian order.
            buffer.AddRange(6.ToBigEndianBytes(1));
            buffer.Add(UiStreamingEqualizerBassControlStateChangedV1Notification.SubcmdId);
            var length = (byte)4;
            buffer.Add(length);
            buffer.AddRange(19.ToBigEndianBytes(2));
            buffer.AddRange(flags.ToBigEndianBytes(1));
            buffer.AddRange(level.ToBigEndianBytes(1));
            return buffer;
        }
        public static (byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0 to 4 are indexed without a count check, so input needs at least five bytes;
            // the raw CanDeserialize overload guards this.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiStreamingEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            if (bytes.GetUInt16(3, true) != 19)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // Flags and Level fall back to 0 when the input ends before offset 5 or 6.
            var flags = bytes.Count < 6 ? (byte)0 : bytes[5];
            var level = bytes.Count < 7 ? (byte)0 : bytes[6];
            // A frame is three header bytes plus length more: with length 4, a 10-byte input
            // returns its last 3 bytes from offset 7, and a 7-byte input returns an empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiStreamingEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            // Here the object id sits at argument offsets 1–2 and is matched against the ObjectId
            // enum.
            if (notification.ArgumentBytes.GetUInt16(1, true) != (int) ObjectId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
        
            // Seven bytes is the full frame ToBytes writes, so FromBytes then needs no defaults.
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiStreamingEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3, true) != 19)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder("UiStreamingEqualizerBassControlStateChangedV1Notification(");
            // Fields are listed in wire order after SubcmdId.
            builder.Append(string.Format("{0}: {1}", "SubcmdId", UiStreamingEqualizerBassControlStateChangedV1Notification.SubcmdId));
            builder.Append(string.Format(", {0}: {1}", "Length", Length));
            builder.Append(string.Format(", {0}: {1}", "ObjectId", ObjectId));
            builder.Append(string.Format(", {0}: {1}", "Flags", Flags));
            builder.Append(string.Format(", {0}: {1}", "Level", Level));
            builder.Append(")");
            return builder.ToString();
        }
    }
}
