/*
 * Decodes and encodes a system-group event whose payload carries three on/off flags packed into
 * two bytes. The constructor runs FromBytes on the incoming bytes and copies out the flags. It
 * keeps only the bytes this event used, which GetBytes later returns, and hands any trailing bytes
 * back through the out parameter for the next decoder. ToBytes builds the same layout from three
 * booleans. The two CanDeserialize overloads are quick checks a caller can run before
 * constructing.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;

#pragma warning disable CS1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>Represents enable/disable control values within the AMP used to monitor service attributes of the processor. </summary> 
    internal class SysControlsChangedV1Notification : ISysControlsChangedV1Notification
    {
        /// <summary>
        /// Holds only this event's bytes, not the caller's whole buffer, when more data followed
        /// the event.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;
        
        public SysControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            var (length0, InhibitNvmUpdate0, InhibitNvmHealthCheck0, ForceLowBatteryStreamingThreshold0) = FromBytes(rawBytes, out remainingBytes);
            // remainingBytes.Offset marks where this event ends, so taking that many leading bytes
            // drops the trailing data; when nothing remains, the input list is kept as given.
            _rawBytes = remainingBytes.Count > 0 ? new System.ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray<byte>(), 0, remainingBytes.Offset)
                                                 : rawBytes;
            InhibitNvmUpdate = InhibitNvmUpdate0;
            InhibitNvmHealthCheck = InhibitNvmHealthCheck0;
            ForceLowBatteryStreamingThreshold = ForceLowBatteryStreamingThreshold0;
        }
        
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.System;
        public static byte SubcmdId { get; } = 2;
        
        public byte Length { get; }
        public bool InhibitNvmUpdate { get; }
        public bool InhibitNvmHealthCheck { get; }
        public bool ForceLowBatteryStreamingThreshold { get; }
        
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public static IReadOnlyList<byte> ToBytes(bool inhibitNvmUpdate, bool inhibitNvmHealthCheck, bool forceLowBatteryStreamingThreshold)
        {
            var payload = new List<byte>();
            payload.AddRange(4.ToBigEndianBytes(1)); // CmdId to bytes
            // The second byte is the event id, the same value as SubcmdId.
            payload.Add(2);
            // Two flag bytes follow, so the length byte counts only them, not the three header
            // bytes.
            var length = (byte)2;
            payload.Add(length);
            {
                byte field = 0;
                // Byte 3 holds the first two flags in bits 0 and 1; with both of them true and the
                // third false, the full frame is 04 02 02 03 00.
                if (inhibitNvmUpdate)      field |= 1 << 0;
                if (inhibitNvmHealthCheck) field |= 1 << 1;
                payload.Add(field);
            }
            {
                byte field = 0;
                // Byte 4 carries the last flag, in bit 0 alone.
                if (forceLowBatteryStreamingThreshold)      field |= 1 << 0;
                payload.Add(field);
            }
            return payload;
        }
        
        public static (byte length, bool InhibitNvmUpdate, bool InhibitNvmHealthCheck, bool ForceLowBatteryStreamingThreshold) FromBytes(IReadOnlyList<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 4) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes[1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var length0 = bytes[2];
            // Each flag read is guarded by the byte count, so a frame cut short after the header
            // decodes the missing flags as false instead of indexing past the end.
            var InhibitNvmUpdate0 = bytes.Count >= 4 ? (bytes[3] & (1 << 0)) != 0 : false;
            var InhibitNvmHealthCheck0 = bytes.Count >= 4 ? (bytes[3] & (1 << 1)) != 0 : false;
            var ForceLowBatteryStreamingThreshold0 = bytes.Count >= 5 ? (bytes[4] & (1 << 0)) != 0 : false;
            // The event spans three header bytes plus length0; with length 2, anything from index
            // 5 onward is handed back as remaining bytes, and an exact-length frame yields the
            // shared empty array.
            remainingBytes = bytes.Count > length0 + 3 ? bytes.SliceArray(length0 + 3, bytes.Count - (length0 + 3))
                                                       : PiccoloProtocolExtensions.EmptyByteArray;
            return (length0, InhibitNvmUpdate0, InhibitNvmHealthCheck0, ForceLowBatteryStreamingThreshold0);
        }
        
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.System) return false;
            if (notification.EventId != SubcmdId) return false;
            // Needs only three argument bytes; the group is compared as a PiccoloEventGroupId, not
            // as the raw first byte.
            if (notification.ArgumentBytes.Count < 3) return false;
            return true;
        }
        
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Requires five bytes, the header plus both flag bytes, which is stricter than
            // FromBytes, where missing flags fall back to false.
            if (bytes.Count < 5) return false;
            if (bytes[0] != 4) return false;
            if (bytes[1] != SubcmdId) return false;
            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("SysControlsChangedV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", InhibitNvmUpdate: {InhibitNvmUpdate}");
            sb.Append($", InhibitNvmHealthCheck: {InhibitNvmHealthCheck}");
            sb.Append($", ForceLowBatteryStreamingThreshold: {ForceLowBatteryStreamingThreshold}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
