/*
 * Parses and builds the nine-byte UI notification for subcommand 9 and object id 16. After the
 * group byte 6, the subcommand, a length byte and the two-byte object id, it carries a flags byte
 * whose lowest bit means muted, then index, level and default value bytes. The constructor runs
 * FromBytes, keeps only this message's bytes for GetBytes, and stores the decoded values.
 * CanDeserialize screens a raw frame or a split notification first, since FromBytes throws when
 * the group, subcommand or object id does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiLeaStreamingVolumeControlStateChangedV1Notification : IUiLeaStreamingVolumeControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        public static byte SubcmdId { get; } = 9;

        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.LeaStreamingVolume;
        public UiLeaStreamingVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // If bytes trail this message, the first remainingBytes.Offset bytes are copied so
            // that GetBytes excludes the trailer. Otherwise the input list itself is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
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
        /// Hands back the stored received bytes rather than re-encoding the properties.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The length byte 6 counts the object id, the flags byte and the three value bytes. For
        /// example, muted false, index 1, level 100 and default 50 give 06 09 06 00 10 00 01 64 32.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(9);
            bytes.Add(6);
            bytes.AddRange(16.ToBigEndianBytes(2));
            byte propertiesBitmask = 0x00;
            if (muted) propertiesBitmask |= 0x01;
            bytes.Add(propertiesBitmask);
            bytes.AddRange(((byte)index).ToBigEndianBytes(1));
            bytes.AddRange(((byte)level).ToBigEndianBytes(1));
            bytes.AddRange(((byte)defaultValue).ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// The first five bytes are indexed unchecked, so a shorter input throws; CanDeserialize
        /// guards against that. Missing trailing fields become false or 0. Any bytes beyond length
        /// plus three are returned in remainingBytes.
        /// </summary>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            if (bytes.GetUInt16(3) != 16) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            var muted = (bytes.Count >= 6 && (bytes[5] & 0x01) != 0x00);
            byte index = (bytes.Count < 7 ? default : bytes[6]);
            byte level = (bytes.Count < 8 ? default : bytes[7]);
            byte defaultValue = (bytes.Count < 9 ? default : bytes[8]);
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }
        
        /// <summary>
        /// The threshold of 7 and the object-id offset of 1 equal the raw-frame 9 and 3 less the
        /// two leading id bytes.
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
        /// Needs the full nine bytes and object id 16; any other id belongs to another control.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 9) return false;
            if (bytes[0] != 6) return false;
            if (bytes[1] != SubcmdId) return false;
            if (bytes.GetUInt16(3) != 16) return false;
            return true;
        }
        
        /// <summary>
        /// SubcmdId and ObjectId print the class constants, not anything parsed.
        /// </summary>
        public override string ToString()
        {
            var message = new StringBuilder("UiLeaStreamingVolumeControlStateChangedV1Notification(");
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
