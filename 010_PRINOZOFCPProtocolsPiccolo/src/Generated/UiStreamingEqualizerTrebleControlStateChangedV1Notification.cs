/*
 * Reads, writes and matches one binary notification whose layout is byte 0 = 6, byte 1 = SubcmdId
 * 9, byte 2 = length, bytes 3–4 = object id 21, byte 5 = flags and byte 6 = level. The constructor
 * relies on FromBytes for validation and field extraction. It stores only the bytes of this frame
 * and passes the rest back through remainingBytes for the next parser. ToBytes assembles the same
 * layout from a flags and level value. The CanDeserialize overloads test raw bytes or a split
 * notification without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiStreamingEqualizerTrebleControlStateChangedV1Notification : IUiStreamingEqualizerTrebleControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerTrebleControl;
        public UiStreamingEqualizerTrebleControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var flags, var level) = FromBytes(rawBytes, out remainingBytes);
            // If bytes follow the frame, the part before remainingBytes' Offset is copied out so
            // GetBytes yields exactly one message; with nothing after it, the original list is
            // reused.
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
            // Example: ToBytes(0x02, 0x10) gives 06 09 04 00 15 02 10; 00 15 is 21 in big-endian
            // order.
            buffer.AddRange(6.ToBigEndianBytes(1));
            buffer.Add(UiStreamingEqualizerTrebleControlStateChangedV1Notification.SubcmdId);
            var length = (byte)4;
            buffer.Add(length);
            buffer.AddRange(21.ToBigEndianBytes(2));
            buffer.AddRange(flags.ToBigEndianBytes(1));
            buffer.AddRange(level.ToBigEndianBytes(1));
            return buffer;
        }
        public static (byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Header bytes 0 to 4 are read with no length check, so at least five bytes must be
            // supplied.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiStreamingEqualizerTrebleControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            if (bytes.GetUInt16(3, true) != 21)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // A flags or level byte missing from short input reads as 0.
            var flags = bytes.Count < 6 ? (byte)0 : bytes[5];
            var level = bytes.Count < 7 ? (byte)0 : bytes[6];
            // The frame covers three header bytes plus length more: for length 4 and an 8-byte
            // input, the 1 byte at offset 7 is returned, and at 7 bytes or fewer an empty array is
            // returned.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiStreamingEqualizerTrebleControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            // In the split form, the object id is taken from argument offsets 1–2 and matched
            // against the ObjectId enum.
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
        
            // Seven bytes is the whole frame ToBytes produces, so every FromBytes field is then
            // present.
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiStreamingEqualizerTrebleControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3, true) != 21)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder("UiStreamingEqualizerTrebleControlStateChangedV1Notification(");
            // Fields follow SubcmdId in the same order they occupy on the wire.
            builder.Append(string.Format("{0}: {1}", "SubcmdId", UiStreamingEqualizerTrebleControlStateChangedV1Notification.SubcmdId));
            builder.Append(string.Format(", {0}: {1}", "Length", Length));
            builder.Append(string.Format(", {0}: {1}", "ObjectId", ObjectId));
            builder.Append(string.Format(", {0}: {1}", "Flags", Flags));
            builder.Append(string.Format(", {0}: {1}", "Level", Level));
            builder.Append(")");
            return builder.ToString();
        }
    }
}
