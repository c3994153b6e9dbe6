/*
 * Parses and builds the device-group notification with subcommand 9. It has no arguments, so a
 * message is just the group ID 0, the subcommand and a length of 0. The constructor validates the
 * header through FromBytes and keeps only this message's bytes, leaving any following bytes in
 * remainingBytes for the caller. CanDeserialize tests either a decoded event notification or a raw
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevServicesResetV1Notification : IDevServicesResetV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public DevServicesResetV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // If bytes follow the message, the ones before remainingBytes.Offset are copied so
            // GetBytes excludes them. Otherwise the input list itself is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;
        
        public static byte SubcmdId { get; } = 9;

        public byte Length { get; }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(0.ToBigEndianBytes(1)); // bytes[0] = Groupd ID //
            bytes.Add((byte)9); // bytes[1] = Subcmd ID //
            const byte argumentsLength = (0); bytes.Add(argumentsLength);
            
            return bytes;
        }

        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // These reads of indices 0 to 2 are not preceded by a count check.
            // CanDeserialize(bytes) ensures at least 3 bytes.
            if (bytes[0] != 0) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var argumentsLength = bytes[2];

            // The header is 3 bytes plus argumentsLength. For example, a 4-byte buffer with a
            // length of 0 leaves 1 remaining byte, and a 3-byte buffer gives the empty array.
            remainingBytes = bytes.Count > argumentsLength + 3 ? bytes.SliceArray(argumentsLength + 3, bytes.Count - (argumentsLength + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return;
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Device) { return false; }
            if (notification.EventId != SubcmdId) { return false; }
            // The event must match group and subcommand 9 and carry at least one argument byte.
            if (notification.ArgumentBytes.Count < 1) { return false; }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 3) { return false; }
            if (bytes[0] != 0) { return false; }
            if (bytes[1] != SubcmdId) { return false; }
            return true;
        }
        public override string ToString()
        {
            var sb = new StringBuilder("DevServicesResetV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
