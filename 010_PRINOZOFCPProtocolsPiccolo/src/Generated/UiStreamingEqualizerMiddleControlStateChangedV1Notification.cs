/*
 * Handles one binary notification in both directions: byte 0 is 6, byte 1 the SubcmdId 9, byte 2 a
 * length, bytes 3–4 the object id 20, then a flags byte and a level byte. Construction goes
 * through FromBytes, which validates the header and splits off any bytes past the frame. Those
 * trailing bytes come back through remainingBytes, so parsing can continue on a stream. ToBytes
 * emits the same seven-byte layout, and both CanDeserialize overloads answer whether input matches
 * before a constructor would throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiStreamingEqualizerMiddleControlStateChangedV1Notification : IUiStreamingEqualizerMiddleControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerMiddleControl;
        public UiStreamingEqualizerMiddleControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var flags, var level) = FromBytes(rawBytes, out remainingBytes);
            // The prefix before remainingBytes' Offset is copied into a fresh array when trailing
            // data exists, so this object's bytes hold only its own frame; with no remainder the
            // input list is stored as is.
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
            // Example: ToBytes(0x00, 0x07) gives 06 09 04 00 14 00 07; 00 14 is 20 written as two
            // big-endian bytes.
            buffer.AddRange(6.ToBigEndianBytes(1));
            buffer.Add(UiStreamingEqualizerMiddleControlStateChangedV1Notification.SubcmdId);
            var length = (byte)4;
            buffer.Add(length);
            buffer.AddRange(20.ToBigEndianBytes(2));
            buffer.AddRange(flags.ToBigEndianBytes(1));
            buffer.AddRange(level.ToBigEndianBytes(1));
            return buffer;
        }
        public static (byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header checks read bytes 0 to 4 unconditionally, so fewer than five bytes fail
            // in the indexer rather than with a protocol exception.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiStreamingEqualizerMiddleControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            if (bytes.GetUInt16(3, true) != 20)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // A missing flags or level byte becomes 0 rather than an error.
            var flags = bytes.Count < 6 ? (byte)0 : bytes[5];
            var level = bytes.Count < 7 ? (byte)0 : bytes[6];
            // length + 3 marks where this frame ends: with length 4 and 9 input bytes, 2 bytes
            // from offset 7 are returned; with exactly 7 bytes, an empty array is returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiStreamingEqualizerMiddleControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            // The notification form carries the object id at argument offsets 1–2 and compares it
            // with the ObjectId enum.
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
        
            // Requiring seven bytes ensures every field FromBytes reads is present.
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiStreamingEqualizerMiddleControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3, true) != 20)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder("UiStreamingEqualizerMiddleControlStateChangedV1Notification(");
            // The output order follows the wire layout, after SubcmdId.
            builder.Append(string.Format("{0}: {1}", "SubcmdId", UiStreamingEqualizerMiddleControlStateChangedV1Notification.SubcmdId));
            builder.Append(string.Format(", {0}: {1}", "Length", Length));
            builder.Append(string.Format(", {0}: {1}", "ObjectId", ObjectId));
            builder.Append(string.Format(", {0}: {1}", "Flags", Flags));
            builder.Append(string.Format(", {0}: {1}", "Level", Level));
            builder.Append(")");
            return builder.ToString();
        }
    }
}
