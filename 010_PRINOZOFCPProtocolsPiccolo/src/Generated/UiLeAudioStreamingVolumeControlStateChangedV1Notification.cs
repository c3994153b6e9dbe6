/*
 * Parses and builds the nine-byte UI notification for subcommand 9 and object id 23. The frame
 * holds a group byte 6, the subcommand, a length byte, a two-byte object id, and a flags byte
 * whose lowest bit is the mute flag, followed by index, level and default value bytes. The
 * constructor delegates parsing to FromBytes, keeps only the bytes that belong to this message,
 * and exposes the decoded fields. CanDeserialize lets a caller test a raw frame or an already
 * split notification before constructing, because FromBytes throws on a wrong header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiLeAudioStreamingVolumeControlStateChangedV1Notification : IUiLeAudioStreamingVolumeControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        public static byte SubcmdId { get; } = 9;

        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.LeAudioStreamingVolume;
        public UiLeAudioStreamingVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // When FromBytes reports trailing bytes, only the first remainingBytes.Offset bytes
            // are copied into a new array, so GetBytes returns this message alone. With no
            // trailer, the input list is kept as given. For example, if the trailing segment
            // starts at offset 9, the first 9 bytes are kept.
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
        /// Returns the received bytes instead of rebuilding them with ToBytes, so the output
        /// matches what was parsed.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The length byte 6 counts two object-id bytes, the flags byte and three value bytes. For
        /// example, muted true, index 2, level 40 and default 30 give 06 09 06 00 17 01 02 28 1E.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(9);
            bytes.Add(6);
            bytes.AddRange(23.ToBigEndianBytes(2));
            byte propertiesBitmask = 0x00;
            if (muted) propertiesBitmask |= 0x01;
            bytes.Add(propertiesBitmask);
            bytes.AddRange(((byte)index).ToBigEndianBytes(1));
            bytes.AddRange(((byte)level).ToBigEndianBytes(1));
            bytes.AddRange(((byte)defaultValue).ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// Bytes 0 to 4 are read with no count check, so call CanDeserialize first. Later fields
        /// fall back to false or 0 when the input ends early. Bytes past the declared length plus
        /// the three header bytes go to remainingBytes; otherwise remainingBytes is the shared
        /// empty array.
        /// </summary>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            if (bytes.GetUInt16(3) != 23) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            var muted = (bytes.Count >= 6 && (bytes[5] & 0x01) != 0x00);
            byte index = (bytes.Count < 7 ? default : bytes[6]);
            byte level = (bytes.Count < 8 ? default : bytes[7]);
            byte defaultValue = (bytes.Count < 9 ? default : bytes[8]);
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }
        
        /// <summary>
        /// Works on a notification whose group and event are already split off. The minimum of 7
        /// and the object-id offset of 1 are the raw-frame values 9 and 3, each less the two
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
        /// Requires all nine bytes, whereas FromBytes tolerates missing trailing fields.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 9) return false;
            if (bytes[0] != 6) return false;
            if (bytes[1] != SubcmdId) return false;
            if (bytes.GetUInt16(3) != 23) return false;
            return true;
        }
        
        /// <summary>
        /// SubcmdId and ObjectId are the class constants, not values read from the bytes.
        /// </summary>
        public override string ToString()
        {
            var message = new StringBuilder("UiLeAudioStreamingVolumeControlStateChangedV1Notification(");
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
