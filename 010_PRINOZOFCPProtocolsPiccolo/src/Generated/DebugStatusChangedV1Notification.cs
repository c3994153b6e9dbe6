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
    /// Notification indicating fee status change.
    /// </summary>
    internal class DebugStatusChangedV1Notification : IDebugStatusChangedV1Notification
    {
        // Data members
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Deserialize constructor for a DebugStatusChangedV1Notification event notification
        /// </summary>
        /// <param name="rawBytes">Raw bytes containing the event notification to deserialize</param>
        /// <param name="remainingBytes">Array offset of the remaining bytes after deserialization</param>
        public DebugStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // The cmdId and subcmdId are checked inside FromBytes, so a wrong frame throws before
            // any field is set.
            byte flags1;
            flags1 = FromBytes(rawBytes, out remainingBytes);

            // allocate read-only list only containing the deserialized bytes
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

            // Length is never assigned, so it always reads 0.
            Flags = flags1;
            // The range 0 to 255 covers every byte, so this check never throws.
            Flags.ThrowIfOutOfBounds("Flags", ((byte) 0), ((byte)255));
        }

        /// <summary>
        /// Represents the event notification id DebugStatusChangedV1
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Debug;

        /// <summary>
        /// Represents the event notification id DebugStatusChangedV1
        /// </summary>
        public static byte SubcmdId { get; } = ((byte)1);

        /// <summary>
        /// Represents the argument length of the event notification
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Indicates any error that has occurred since the last time this was sent.
        /// </summary>
        public byte Flags { get; }

        /// <summary>
        /// GetBytes function for a DebugStatusChangedV1Notification event notification
        /// </summary>
        /// <returns>The raw bytes associated with the DebugStatusChangedV1 event notification</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        // DebugStatusChangedV1Notification
        public static IReadOnlyList<byte> ToBytes(byte flags)
        {
            var stream = new List<byte>();

            // 11 is the cmdId byte that FromBytes and CanDeserialize compare against.
            stream.AddRange(11.ToBigEndianBytes(1));    // cmdId gets packed
            stream.Add(((byte)1));    // subcmdId gets packed
            // The payload is one flags byte, so the whole frame is 4 bytes.
            var length = ((byte) 1);
            stream.Add(length);    // length field
            stream.AddRange(flags.ToBigEndianBytes(1));    // flags gets packed

            return stream;
        }

        // DebugStatusChangedV1Notification
        public static byte FromBytes(
            IReadOnlyList<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // No count check is made here; CanDeserialize(bytes) requires at least 4 bytes before
            // this is called.
            if (bytes[0] != 11) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != 1) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var length = bytes[2];
            // If the flags byte is missing, flags decode as 0.
            var flags = bytes.Count < 4 ? ((byte)(0)) : bytes[3];

            // Bytes after the header and payload are returned as a new slice. For example, 6 bytes
            // with length 1 leave 2.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return flags;
        }

        /// <summary>
        /// ToString function for a DebugStatusChangedV1Notification event notification
        /// </summary>
        /// <returns>The subcmdId, length, and raw bytes associated with the DebugStatusChangedV1 event notification</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("DebugStatusChangedV1Notification(");

            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", Flags: {Flags}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// CanDeserialize function for a DebugStatusChangedV1Notification event notification
        /// </summary>
        /// <returns>True if there are sufficient bytes to deserialize, false if the number of bytes is insufficient</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // This check is made on the argument bytes, which need only 2 bytes, while the raw
            // overload needs 4.
            if (notification.GroupId != PiccoloEventGroupId.Debug) { return false; }
            if (notification.EventId != 1) { return false; }
            if (notification.ArgumentBytes.Count < 2) { return false; }
            return true;
        }

        /// <summary>
        /// CanDeserialize function for a DebugStatusChangedV1Notification event notification
        /// </summary>
        /// <returns>True if there are sufficient bytes to deserialize, false if the number of bytes is insufficient</returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // At least 4 bytes are needed: cmdId, subcmdId, length and flags.
            if (bytes.Count < 4) { return false; }
            if (bytes[0] != 11) { return false; }
            if (bytes[1] != 1) { return false; }
            return true;
        }
    }
    #endregion    // Notification Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
