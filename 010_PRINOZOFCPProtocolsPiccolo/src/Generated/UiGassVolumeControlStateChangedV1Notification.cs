/*
 * Parses and builds the UiGassVolumeControlStateChangedV1 event, which reports muted, index, level
 * and default value for one fixed control object. The byte form is 6, SubcmdId 9, length 6, the
 * two-byte object id 10, a flag byte whose bit 0 is muted, then index, level and default value,
 * nine bytes in all. The CanDeserialize overloads screen a notification or a raw list, checking
 * group, event id, length and object id before the constructor runs FromBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Command response implementation for command UiGassVolumeControlStateChangedV1
    /// </summary>
    internal class UiGassVolumeControlStateChangedV1Notification : IUiGassVolumeControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public UiGassVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, muted, index, level, defaultValue) = FromBytes(rawBytes, out remainingBytes);
            // Only the bytes this event consumed are kept as raw bytes: the first
            // remainingBytes.Offset bytes are copied when a remainder exists.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Length = length;
            Muted = muted;
            Index = index;
            Level = level;
            DefaultValue = defaultValue;
            Index.ThrowIfOutOfBounds(nameof(Index), 0, 255);
            Level.ThrowIfOutOfBounds(nameof(Level), 0, 255);
            DefaultValue.ThrowIfOutOfBounds(nameof(DefaultValue), 0, 255);
        }
        
        /// <inheritdoc/>
        public byte Length { get; }
        /// <inheritdoc/>
        public bool Muted { get; }
        /// <inheritdoc/>
        public byte Index { get; }
        /// <inheritdoc/>
        public byte Level { get; }
        /// <inheritdoc/>
        public byte DefaultValue { get; }

        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// For muted with index 2, level 50 and default 30, the list is 6, 9, 6, the two object-id
        /// bytes for 10, 0x01, 2, 50, 30.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            byte argumentLength = 6;
            bytes.Add(argumentLength);
            // The object id is written as the literal 10, which FromBytes and the byte-list
            // CanDeserialize compare with.
            bytes.AddRange(10.ToBigEndianBytes(2));
            // Muted sets bit 0 of the flag byte; the other bits stay zero.
            byte argument1 = 0;
            if (muted)
            {
                argument1 |= 0x1;
            }
            bytes.Add(argument1);
            bytes.AddRange(index.ToBigEndianBytes(1));
            bytes.AddRange(level.ToBigEndianBytes(1));
            bytes.AddRange(defaultValue.ToBigEndianBytes(1));
            return bytes;
        }

        public static (byte, bool, byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var cBytesInArgument = (byte) bytes[2];

            // A wrong object id throws. FromBytes is therefore stricter than the field reads after
            // it, which default when the list is short.
            if (bytes.GetUInt16(3, true) != 10)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // Only bit 0 decides muted, so a flag byte of 0x03 gives true and 0x02 gives false.
            var muted = bytes.Count >= 6 && ((bytes[5] & 0x1) != 0);
            var index = bytes.Count >= 7 ? (byte) bytes[6] : (byte) 0;
            var level = bytes.Count >= 8 ? (byte) bytes[7] : (byte) 0;
            var defaultValue = bytes.Count >= 9 ? (byte) bytes[8] : (byte) 0;
            // Data after the three header bytes plus the declared length is returned as remainder.
            // With length 6 and 11 bytes, the last 2 remain.
            remainingBytes = bytes.Count > cBytesInArgument + 3 ? bytes.SliceArray(cBytesInArgument+3, bytes.Count - (cBytesInArgument+3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (cBytesInArgument, muted, index, level, defaultValue);
        }

        /// <summary>
        /// Determines if bytes from a Piccolo event notification can be deserialized to this event notification
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The notification must be in the UserInterface group with event id 9 and at least 7
            // argument bytes. The object id must appear at offset 1 of those bytes.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }
            // Here the object id is compared with the ObjectId enum value, while the byte-list
            // overload compares with the literal 10 at offset 3.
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

        /// <summary>
        /// Determines if the bytes can be deserialized to this event notification
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Ensure the array is the minimum length (can't determine actual length without parsing the bytes)
            if (bytes.Count < 9)
            {
                // Nine bytes is the full event, so anything shorter is rejected before offsets 3
                // and 4 are read.
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            // objectId
            if (bytes.GetUInt16(3, true) != 10)
            {
                return false;
            }
            return true;
        }

	    public override string ToString()
	    {
		    var sb = new StringBuilder($"{nameof(UiGassVolumeControlStateChangedV1Notification)}(");
		    sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
		    sb.Append($", {nameof(Length)}: {Length}");
		    sb.Append($", {nameof(ObjectId)}: {ObjectId}");
		    sb.Append($", {nameof(Muted)}: {Muted}");
		    sb.Append($", {nameof(Index)}: {Index}");
		    sb.Append($", {nameof(Level)}: {Level}");
		    sb.Append($", {nameof(DefaultValue)}: {DefaultValue}");
		    sb.Append(")");
		    return sb.ToString();
	    }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 9;
        /// <summary>
        /// Used in the notification check and in ToString; the byte-form methods use the number 10
        /// instead.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.GassVolume;
    }
}
