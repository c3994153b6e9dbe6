/*
 * Parses and builds the nine-byte UI notification for subcommand 9 and object id 1. After the
 * group byte 6, the subcommand, a length byte and the two-byte object id, it carries a flags byte
 * whose lowest bit is muted, then index, level and default value bytes. The constructor runs
 * FromBytes, keeps only this message's bytes for GetBytes, and exposes the decoded values.
 * CanDeserialize tests a raw frame or a split notification first, since FromBytes throws on a
 * mismatched header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiMicrophoneVolumeControlStateChangedV1Notification : IUiMicrophoneVolumeControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        public static byte SubcmdId { get; } = 9;

        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.MicrophoneVolume;
        public UiMicrophoneVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // If bytes follow this message, the first remainingBytes.Offset bytes are copied so
            // that GetBytes omits them. Otherwise the input list is stored as is.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Length = tuple.Item1;
            Muted = tuple.Item2;
            Index = tuple.Item3;
            Level = tuple.Item4;
            DefaultValue = tuple.Item5;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), (byte) 0, (byte) 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), (byte) 0, (byte) 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), (byte) 0, (byte) 255);
        }


        public byte Length { get; }
        public bool Muted { get; }
        public byte Index { get; }
        public byte Level { get; }
        public byte DefaultValue { get; }
        

        /// <summary>
        /// Returns the stored received bytes, not a fresh encoding of the properties.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The length byte 6 covers the object id, the flags byte and three value bytes. For
        /// example, muted true, index 0, level 10 and default 10 give 06 09 06 00 01 01 00 0A 0A.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(9);
            bytes.Add(6);
            bytes.AddRange(1.ToBigEndianBytes(2));
            byte propertiesBitmask = 0x00;
            if (muted) propertiesBitmask |= 0x01;
            bytes.Add(propertiesBitmask);
            bytes.AddRange(((byte)index).ToBigEndianBytes(1));
            bytes.AddRange(((byte)level).ToBigEndianBytes(1));
            bytes.AddRange(((byte)defaultValue).ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// Bytes 0 to 4 are read unchecked, so run CanDeserialize first. Absent trailing fields
        /// decode as false or 0. Bytes beyond length plus three are handed back in remainingBytes,
        /// otherwise the shared empty array.
        /// </summary>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            if (bytes.GetUInt16(3) != 1) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            var muted = (bytes.Count >= 6 && (bytes[5] & 0x01) != 0x00);
            byte index = (bytes.Count < 7 ? default : bytes[6]);
            byte level = (bytes.Count < 8 ? default : bytes[7]);
            byte defaultValue = (bytes.Count < 9 ? default : bytes[8]);
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }
        
        /// <summary>
        /// The threshold of 7 and the object-id offset of 1 are the raw-frame 9 and 3 less the two
        /// leading id bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 7) return false;
            if (notification.ArgumentBytes.GetUInt16(1) != (ushort)ObjectId) return false;
            if (notification.ArgumentBytes.Count < 7) return false;
            return true;
        }
        
        /// <summary>
        /// Requires nine bytes and object id 1, stricter than FromBytes about length.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 9) return false;
            if (bytes[0] != 6) return false;
            if (bytes[1] != SubcmdId) return false;
            if (bytes.GetUInt16(3) != 1) return false;
            return true;
        }
        
        /// <summary>
        /// SubcmdId and ObjectId are the class constants, not parsed values.
        /// </summary>
        public override string ToString()
        {
            var message = new StringBuilder("UiMicrophoneVolumeControlStateChangedV1Notification(");
            message.Append($"SubcmdId: {SubcmdId}");
            message.Append($", Length: {Length}");
            message.Append($", ObjectId: {ObjectId}");
            message.Append($", Muted: {Muted}");
            message.Append($", Index: {Index}");
            message.Append($", Level: {Level}");
            message.Append($", DefaultValue: {DefaultValue}");
            message.Append(")");
            return message.ToString();
        }
    }

}
