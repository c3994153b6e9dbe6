using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
// ReSharper disable once CheckNamespace
// ReSharper disable once PartialTypeWithSinglePart
// ReSharper disable once RedundantNameQualifier
public static partial class PiccoloProtocolExtensions
{
    // <placeholder for piccolo extension methods>
}

    #region Notification Implementation
    /// <summary>
    /// Notification indicating that the device connection became inactive.
    /// </summary>
    internal class DevConnectionInactiveV1Notification : IDevConnectionInactiveV1Notification
    {
        // Data members
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Deserialize constructor for a DevConnectionInactiveV1Notification event notification
        /// </summary>
        /// <param name="rawBytes">Raw bytes containing the event notification to deserialize</param>
        /// <param name="remainingBytes">Array offset of the remaining bytes after deserialization</param>
        public DevConnectionInactiveV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // This throws on a cmdId other than 0 or a subcmdId other than 8. Nothing is decoded.
            FromBytes(rawBytes, out remainingBytes);

            // allocate read-only list only containing the deserialized bytes
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);
        }

        /// <summary>
        /// Represents the event notification id DevConnectionInactiveV1
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;

        /// <summary>
        /// Represents the event notification id DevConnectionInactiveV1
        /// </summary>
        public static byte SubcmdId { get; } = ((byte)8);

        /// <summary>
        /// Represents the argument length of the event notification
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// GetBytes function for a DevConnectionInactiveV1Notification event notification
        /// </summary>
        /// <returns>The raw bytes associated with the DevConnectionInactiveV1 event notification</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        // DevConnectionInactiveV1Notification
        public static IReadOnlyList<byte> ToBytes()
        {
            var stream = new List<byte>();

            // 0 is the cmdId byte that FromBytes and CanDeserialize compare against.
            stream.AddRange(0.ToBigEndianBytes(1));    // cmdId gets packed
            stream.Add(((byte)8));    // subcmdId gets packed
            // There is no payload, so the frame is just the 3 header bytes.
            var length = ((byte) 0);
            stream.Add(length);    // length field

            return stream;
        }

        // DevConnectionInactiveV1Notification
        public static void FromBytes(
            IReadOnlyList<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // The count is not checked here; CanDeserialize(bytes) requires 3 bytes first.
            if (bytes[0] != 0) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != 8) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var length = bytes[2];

            // Anything after the 3 header bytes and the declared payload is returned. For example,
            // with length 0 and 5 bytes, 2 are left over.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// ToString function for a DevConnectionInactiveV1Notification event notification
        /// </summary>
        /// <returns>The subcmdId, length, and raw bytes associated with the DevConnectionInactiveV1 event notification</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("DevConnectionInactiveV1Notification(");

            sb.Append($"SubcmdId: {SubcmdId}");
            // Length is never set, so it always prints 0.
            sb.Append($", Length: {Length}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// CanDeserialize function for a DevConnectionInactiveV1Notification event notification
        /// </summary>
        /// <returns>True if there are sufficient bytes to deserialize, false if the number of bytes is insufficient</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The enum is cast across types, so EnsEventGroupIds.Device must equal the matching
            // PiccoloEventGroupId value.
            if (notification.GroupId != (PiccoloEventGroupId)EnsEventGroupIds.Device) { return false; }
            if (notification.EventId != 8) { return false; }
            if (notification.ArgumentBytes.Count < 1) { return false; }
            return true;
        }

        /// <summary>
        /// CanDeserialize function for a DevConnectionInactiveV1Notification event notification
        /// </summary>
        /// <returns>True if there are sufficient bytes to deserialize, false if the number of bytes is insufficient</returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 3 bytes is the minimum: cmdId, subcmdId and length.
            if (bytes.Count < 3) { return false; }
            if (bytes[0] != 0) { return false; }
            if (bytes[1] != 8) { return false; }
            return true;
        }
    }
    #endregion    // Notification Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
