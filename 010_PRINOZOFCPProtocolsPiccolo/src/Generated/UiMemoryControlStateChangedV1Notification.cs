/*
 * Parses and builds the eight-byte UI notification for subcommand 9 and object id 0. It carries a
 * flags byte holding five on/off states, followed by an index byte and a tinnitus enable bitmap
 * byte. The constructor runs FromBytes, keeps only this message's bytes for GetBytes, and copies
 * the eight decoded values out. CanDeserialize screens a raw frame or a split notification first,
 * because FromBytes throws on a wrong group, subcommand or object id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiMemoryControlStateChangedV1Notification : IUiMemoryControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        public static byte SubcmdId { get; } = 9;

        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.MemoryControl;
        public UiMemoryControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // When a trailer follows, the first remainingBytes.Offset bytes are copied so that
            // GetBytes covers this message only. Without a trailer, the input list is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Length = tuple.Item1;
            E2eAtrActive = tuple.Item2;
            AtrActive = tuple.Item3;
            AutoSwitchActive = tuple.Item4;
            DnnSeActive = tuple.Item5;
            DemoActive = tuple.Item6;
            Index = tuple.Item7;
            // The eighth tuple element is reached through Rest, because a value tuple stores only
            // seven items directly.
            TinnitusEnableBitmap = tuple.Rest.Item1;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), (byte) 0, (byte) 255);
        }


        public byte Length { get; }
        public bool E2eAtrActive { get; }
        public bool AtrActive { get; }
        public bool AutoSwitchActive { get; }
        public bool DnnSeActive { get; }
        public bool DemoActive { get; }
        public byte Index { get; }
        public byte TinnitusEnableBitmap { get; }
        

        /// <summary>
        /// Returns the bytes as received rather than re-encoding them through ToBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The length byte 5 counts the object id, flags, index and bitmap bytes. The flags use
        /// bits 0x01, 0x02, 0x08, 0x10 and 0x20; bit 0x04 is neither set here nor read in
        /// FromBytes. For example, only atrActive and demoActive with index 4 and bitmap 0x03 give
        /// 06 09 05 00 00 22 04 03.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool e2eAtrActive, bool atrActive, bool autoSwitchActive, bool dnnSeActive, bool demoActive, byte index, byte tinnitusEnableBitmap)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(9);
            bytes.Add(5);
            bytes.AddRange(0.ToBigEndianBytes(2));
            byte propertiesBitmask = 0x00;
            if (e2eAtrActive) propertiesBitmask |= 0x01;
            if (atrActive) propertiesBitmask |= 0x02;
            if (autoSwitchActive) propertiesBitmask |= 0x08;
            if (dnnSeActive) propertiesBitmask |= 0x10;
            if (demoActive) propertiesBitmask |= 0x20;
            bytes.Add(propertiesBitmask);
            bytes.AddRange(((byte)index).ToBigEndianBytes(1));
            bytes.Add(tinnitusEnableBitmap);
            return bytes;
        }

        /// <summary>
        /// The first five bytes are indexed without a count check. Each flag is false when byte 5
        /// is absent, and index and bitmap become 0 when their bytes are missing. Bytes past length
        /// plus three are returned as remainingBytes.
        /// </summary>
        public static (byte length, bool e2eAtrActive, bool atrActive, bool autoSwitchActive, bool dnnSeActive, bool demoActive, byte index, byte tinnitusEnableBitmap) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 6) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length = bytes[2];
            if (bytes.GetUInt16(3) != 0) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            var e2eAtrActive = (bytes.Count >= 6 && (bytes[5] & 0x01) != 0x00);
            var atrActive = (bytes.Count >= 6 && (bytes[5] & 0x02) != 0x00);
            var autoSwitchActive = (bytes.Count >= 6 && (bytes[5] & 0x08) != 0x00);
            var dnnSeActive = (bytes.Count >= 6 && (bytes[5] & 0x10) != 0x00);
            var demoActive = (bytes.Count >= 6 && (bytes[5] & 0x20) != 0x00);
            byte index = (bytes.Count < 7 ? default : bytes[6]);
            byte tinnitusEnableBitmap = (bytes.Count < 8 ? default : bytes[7]);
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, e2eAtrActive, atrActive, autoSwitchActive, dnnSeActive, demoActive, index, tinnitusEnableBitmap);
        }
        
        /// <summary>
        /// The minimum of 6 and the object-id offset of 1 are the raw-frame 8 and 3 less the two
        /// leading id bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface) return false;
            if (notification.EventId != SubcmdId) return false;
            if (notification.ArgumentBytes.Count < 6) return false;
            if (notification.ArgumentBytes.GetUInt16(1) != (ushort)ObjectId) return false;
            if (notification.ArgumentBytes.Count < 6) return false;
            return true;
        }
        
        /// <summary>
        /// Demands all eight bytes and object id 0.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 8) return false;
            if (bytes[0] != 6) return false;
            if (bytes[1] != SubcmdId) return false;
            if (bytes.GetUInt16(3) != 0) return false;
            return true;
        }
        
        /// <summary>
        /// SubcmdId and ObjectId come from the class constants, not from the parsed bytes.
        /// </summary>
        public override string ToString()
        {
            var message = new StringBuilder("UiMemoryControlStateChangedV1Notification(");
            message.Append($"SubcmdId: {SubcmdId}");
            message.Append($", Length: {Length}");
            message.Append($", ObjectId: {ObjectId}");
            message.Append($", E2eAtrActive: {E2eAtrActive}");
            message.Append($", AtrActive: {AtrActive}");
            message.Append($", AutoSwitchActive: {AutoSwitchActive}");
            message.Append($", DnnSeActive: {DnnSeActive}");
            message.Append($", DemoActive: {DemoActive}");
            message.Append($", Index: {Index}");
            message.Append($", TinnitusEnableBitmap: {TinnitusEnableBitmap}");
            message.Append(")");
            return message.ToString();
        }
    }

}
