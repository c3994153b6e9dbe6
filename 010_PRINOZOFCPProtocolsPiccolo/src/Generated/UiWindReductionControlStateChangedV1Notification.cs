/*
 * Parses, builds and recognises one binary notification: byte 0 is 6, byte 1 the SubcmdId 9, byte
 * 2 a length, bytes 3–4 the object id 18, byte 5 a flags byte and byte 6 a strength value. The
 * constructor takes the length, flags and strength from FromBytes, keeps only this frame, and
 * returns trailing bytes through remainingBytes. Strength is a WindReductionStrengthSettings value
 * that occupies one byte on the wire. The CanDeserialize overloads check input without throwing
 * before construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiWindReductionControlStateChangedV1Notification : IUiWindReductionControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.WindReductionControl;
        public UiWindReductionControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var flags, var strength) = FromBytes(rawBytes, out remainingBytes);
            // Trailing data leads to a copy of the bytes before remainingBytes' Offset, so
            // GetBytes holds one frame; with nothing left over the input list is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Length = length;
            Flags = flags;
            Strength = strength;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, nameof (Flags), byte.MinValue, byte.MaxValue);
        }
        public byte Length { get; }
        public byte Flags { get; }
        public WindReductionStrengthSettings Strength { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        public static IReadOnlyList<byte> ToBytes(byte flags, WindReductionStrengthSettings strength)
        {
            var buffer = new List<byte>();
            buffer.AddRange(6.ToBigEndianBytes(1));
            buffer.Add(UiWindReductionControlStateChangedV1Notification.SubcmdId);
            var length = (byte)4;
            buffer.Add(length);
            buffer.AddRange(18.ToBigEndianBytes(2));
            buffer.AddRange(flags.ToBigEndianBytes(1));
            // The enum's numeric value is written as a single byte. Example: ToBytes(0x01, a
            // strength of value 2) gives 06 09 04 00 12 01 02.
            buffer.AddRange(((int) strength).ToBigEndianBytes(1));
            return buffer;
        }
        public static (byte, byte, WindReductionStrengthSettings) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0 to 4 are read without a count check, so input needs at least five bytes.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiWindReductionControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            if (bytes.GetUInt16(3, true) != 18)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            var flags = bytes.Count < 6 ? (byte)0 : bytes[5];
            // Only the low three bits of byte 6 survive: 0x0D becomes 5. The result is cast to the
            // enum without checking that it names a member, and a missing byte gives 0.
            var strength = (WindReductionStrengthSettings) (bytes.Count < 7 ? (byte)0 : bytes[6] & 0x7);
            // length + 3 is where the frame ends: for length 4, a 10-byte input returns 3 bytes
            // from offset 7, and a 7-byte input returns an empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, strength);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiWindReductionControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            // Here the object id comes from argument offsets 1–2 and is compared with the ObjectId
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
        
            // Seven bytes covers the full frame, so flags and strength are read from real data.
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiWindReductionControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3, true) != 18)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder("UiWindReductionControlStateChangedV1Notification(");
            // Fields follow SubcmdId in wire order, with Strength shown through the enum's
            // formatting.
            builder.Append(string.Format("{0}: {1}", "SubcmdId", UiWindReductionControlStateChangedV1Notification.SubcmdId));
            builder.Append(string.Format(", {0}: {1}", "Length", Length));
            builder.Append(string.Format(", {0}: {1}", "ObjectId", ObjectId));
            builder.Append(string.Format(", {0}: {1}", "Flags", Flags));
            builder.Append(string.Format(", {0}: {1}", "Strength", Strength));
            builder.Append(")");
            return builder.ToString();
        }
    }
}
