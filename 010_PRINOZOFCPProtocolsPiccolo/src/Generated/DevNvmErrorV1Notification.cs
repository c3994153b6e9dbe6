using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev NVM Error (V1)
    internal class DevNvmErrorV1Notification : IDevNvmErrorV1Notification
    {
        /// <summary> CmdId for the command </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;

        /// <summary> SubcmdId for the command </summary>
        public static byte SubcmdId { get; } = 6;

        /// <summary>
        /// Stores a copy trimmed to the consumed bytes when trailing data exists; otherwise it is
        /// the input list itself.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Constructs an instance of a Dev NVM Error (V1) from a an input byte array (deserialization)
        /// </summary>
        /// <param name="rawBytes">The raw bytes constructing this type</param>
        /// <param name="remainingBytes">The bytes remaining after deserializing the command</param>
        public DevNvmErrorV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // remainingBytes.Offset is used as the consumed count. This holds only when the
            // returned segment indexes the same array from zero.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);
            Error = tuple.Item2;
            TargetId = tuple.Item3;
            Count = tuple.Item4;
            // A ushort is always within 0..65535, so this check never fails.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Count, nameof(Count), (ushort)0, (ushort)65535);
        }

        /// <summary>
        /// The Dev NVM Error (V1) Length
        /// </summary>
        public byte Length { get; }
        
        /// <summary>
        /// NVM error type code
        /// </summary>
        public NvmErrors Error { get; }

        /// <summary>
        /// Target peripheral associated with the error
        /// </summary>
        public NvmErrorTargetIdsV1 TargetId { get; }

        /// <summary>
        /// User defined code. Normally used to help isolate location of the error, but can had additional data like a memory address.
        /// </summary>
        public ushort Count { get; }

        /// <summary>
        /// Gets the underlying bytes of this notification
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary> Serialize the notification to a byte array </summary>
        public static IReadOnlyList<byte> ToBytes(NvmErrors error, NvmErrorTargetIdsV1 targetId, ushort count)
        {
            var bytes = new List<byte>();
            // The first byte is the group ID 0, which FromBytes and CanDeserialize require.
            bytes.AddRange(0.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            // The length counts the error, target and two count bytes.
            byte length = 4;
            bytes.Add(length);
            bytes.AddRange(((int) error).ToBigEndianBytes(1));
            bytes.AddRange(((int) targetId).ToBigEndianBytes(1));
            bytes.AddRange(count.ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary> Deserialize the notification from a byte array </summary>
        public static (byte length, NvmErrors nvm_error, NvmErrorTargetIdsV1 target_id, ushort count) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read without a size check, so callers should first confirm the
            // input with CanDeserialize(bytes), which requires 7 bytes.
            if (bytes[0] != 0)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            var length = bytes[2];
            // Missing fields decode as 0 when the input is shorter than the full 7 bytes.
            var nvmError = bytes.Count < 4 ? (NvmErrors)0 : (NvmErrors)bytes[3];
            var targetId = bytes.Count < 5 ? (NvmErrorTargetIdsV1)0 : (NvmErrorTargetIdsV1)bytes[4];
            var count = bytes.Count < 7 ? (ushort)0 : bytes.GetUInt16(5, true);
            // The header is three bytes (group, subcommand, length), so trailing data starts at
            // length + 3. For example, length 4 starts it at index 7.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, nvmError, targetId, count);
        }
        
        /// <summary> Can the bytes be determined as a valid notification </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if ((byte) notification.GroupId != 0)
                return false;
            if (notification.EventId != SubcmdId)
                return false; 
            // Five argument bytes are required here, and the byte-list overload requires 7 bytes
            // including the two ID bytes.
            if (notification.ArgumentBytes.Count < 5)
                return false;
            return true;
        }
        
        /// <summary> Can the bytes be determined as a valid notification </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 7)
                return false;
            if (bytes[0] != 0)
                return false;
            if (bytes[1] != SubcmdId)
                return false; 
            return true;
        }

        /// <summary>
        /// Prints stringified representation of this notification type
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("DevNvmErrorV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", Error: {Error}");
            sb.Append($", TargetId: {TargetId}");
            sb.Append($", Count: {Count}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
