/*
 * Parses and builds a device-group notification with subcommand 10 that has no arguments. Its
 * whole message is three header bytes: group ID 0, the subcommand and an arguments length of 0.
 * The constructor runs FromBytes to check the header and split off any bytes that follow, then
 * keeps only this message's bytes for GetBytes. The two CanDeserialize overloads let a caller test
 * either an already decoded event notification or a raw buffer before constructing an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevPiccoloKeepAliveTimeoutV1Notification : IDevPiccoloKeepAliveTimeoutV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public DevPiccoloKeepAliveTimeoutV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this message, only the bytes before remainingBytes.Offset are
            // copied, so GetBytes returns this message alone. With nothing left over, the input
            // list is kept as given.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;
        
        public static byte SubcmdId { get; } = 10;

        public byte Length { get; }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(0.ToBigEndianBytes(1)); // bytes[0] = Groupd ID //
            bytes.Add((byte)10); // bytes[1] = Subcmd ID //
            const byte argumentsLength = (0); bytes.Add(argumentsLength);
            
            return bytes;
        }

        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Nothing here checks the count before reading indices 0 to 2. CanDeserialize(bytes)
            // is the check that requires at least 3 bytes.
            if (bytes[0] != 0) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var argumentsLength = bytes[2];

            // argumentsLength + 3 counts the group, subcommand and length bytes. For example, 5
            // bytes with a length of 0 leave 2 remaining bytes, while exactly 3 bytes yield the
            // shared empty array.
            remainingBytes = bytes.Count > argumentsLength + 3 ? bytes.SliceArray(argumentsLength + 3, bytes.Count - (argumentsLength + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return;
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Device) { return false; }
            if (notification.EventId != SubcmdId) { return false; }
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
            var sb = new StringBuilder("DevPiccoloKeepAliveTimeoutV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
