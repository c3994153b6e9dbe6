/*
 * Parses, builds and recognises a nine-byte binary notification: byte 0 is 6, byte 1 the SubcmdId
 * 9, byte 2 a length of 6, bytes 3–4 the object id 2, byte 5 a flags byte carrying the muted bit,
 * then index, level and default bytes. The constructor takes all fields from FromBytes, keeps only
 * this frame, and hands trailing bytes back through remainingBytes for further parsing. ToBytes
 * packs the muted bool into the flags byte, and FromBytes unpacks it. The CanDeserialize overloads
 * test a raw buffer or a split notification before construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiTinnitusVolumeControlStateChangedV1Notification : IUiTinnitusVolumeControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.TinnitusVolume;
        public UiTinnitusVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var muted, var index, var level, var defaultValue) = FromBytes(rawBytes, out remainingBytes);
            // With trailing data present, the bytes before remainingBytes' Offset are copied to a
            // new array so GetBytes returns only this frame; otherwise the input list is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Muted = muted;
            Index = index;
            Level = level;
            DefaultValue = defaultValue;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof (Index), byte.MinValue, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof (Level), byte.MinValue, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof (DefaultValue), byte.MinValue, byte.MaxValue);
        }
        public byte Length { get; }
        public bool Muted { get; }
        public byte Index { get; }
        public byte Level { get; }
        public byte DefaultValue { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var buffer = new List<byte>();
            buffer.AddRange(6.ToBigEndianBytes(1));
            buffer.Add(UiTinnitusVolumeControlStateChangedV1Notification.SubcmdId);
            var length = (byte)6;
            buffer.Add(length);
            buffer.AddRange(2.ToBigEndianBytes(2));
            // Only bit 0 is ever set, from muted; the other flag bits are written as 0. Example:
            // ToBytes(true, 3, 10, 8) gives 06 09 06 00 02 01 03 0A 08.
            byte flags = 0;
            if (muted)
            {
                flags |= 1 << 0;
            }
            buffer.Add(flags);
            buffer.AddRange(index.ToBigEndianBytes(1));
            buffer.AddRange(level.ToBigEndianBytes(1));
            buffer.AddRange(defaultValue.ToBigEndianBytes(1));
            return buffer;
        }
        public static (byte, bool, byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0 to 4 are indexed before any count check, so input must hold at least five
            // bytes.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiTinnitusVolumeControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            if (bytes.GetUInt16(3, true) != 2)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // Only bit 0 of byte 5 counts, so a flags byte of 0x03 still reads as muted, and 0x02
            // reads as not muted; a missing byte gives false.
            var muted = bytes.Count >= 6 && (bytes[5] & 1 << 0) != 0;
            // Index, Level and DefaultValue each read as 0 when the input ends before offsets 6, 7
            // or 8.
            var index = bytes.Count < 7 ? (byte)0 : bytes[6];
            var level = bytes.Count < 8 ? (byte)0 : bytes[7];
            var defaultValue = bytes.Count < 9 ? (byte)0 : bytes[8];
            // With length 6 the frame ends at offset 9: a 12-byte input returns its last 3 bytes,
            // and a 9-byte input returns an empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiTinnitusVolumeControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            // At least seven argument bytes are required before the object id at argument offsets
            // 1–2 is compared with the ObjectId enum.
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }
            if (notification.ArgumentBytes.GetUInt16(1, true) != (int) ObjectId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
        
            // Nine bytes is the full frame ToBytes writes, so FromBytes reads every field
            // directly.
            if (bytes.Count < 9)
            {
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiTinnitusVolumeControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3, true) != 2)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder("UiTinnitusVolumeControlStateChangedV1Notification(");
            // Fields appear in wire order after SubcmdId, with Muted shown as a bool.
            builder.Append(string.Format("{0}: {1}", "SubcmdId", UiTinnitusVolumeControlStateChangedV1Notification.SubcmdId));
            builder.Append(string.Format(", {0}: {1}", "Length", Length));
            builder.Append(string.Format(", {0}: {1}", "ObjectId", ObjectId));
            builder.Append(string.Format(", {0}: {1}", "Muted", Muted));
            builder.Append(string.Format(", {0}: {1}", "Index", Index));
            builder.Append(string.Format(", {0}: {1}", "Level", Level));
            builder.Append(string.Format(", {0}: {1}", "DefaultValue", DefaultValue));
            builder.Append(")");
            return builder.ToString();
        }
    }
}
