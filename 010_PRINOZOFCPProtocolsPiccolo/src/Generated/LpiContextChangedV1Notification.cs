/*
 * Parses and builds the LPI context-changed event. Its layout is a leading 0x02, the subcommand
 * byte 0x04, a length byte, and a 16-bit context id starting at index 3. The constructor runs
 * FromBytes once, stores the id, and keeps only the bytes up to where the next message begins, so
 * GetBytes returns this event alone. The two CanDeserialize overloads let a caller test either a
 * notification object or a raw buffer before constructing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiContextChangedV1Notification : ILpiContextChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        /// <summary>
        /// FromBytes throws when the first two bytes do not match, and remainingBytes receives
        /// whatever follows this event's declared length.
        /// </summary>
        public LpiContextChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var contextId = FromBytes(rawBytes, out remainingBytes);

            // When trailing bytes exist, the first remainingBytes.Offset bytes are copied into a
            // new array; otherwise the caller's list is kept as is.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0,
                    remainingBytes.Offset)
                : rawBytes;

            ContextId = contextId;
            ContextId.ThrowIfOutOfBounds(nameof(ContextId), 0, 0xFFFF);
        }

        #region Implementation of IPiccoloCommandEventMessage

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.LPI;
        public static byte SubcmdId { get; } = 0x04;
        public byte Length { get; }

        #endregion
        #region Implementation of ILpiContextChangedV1

        public ushort ContextId { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        #endregion

        /// <summary>
        /// Writes the layout FromBytes reads: the value 2, subcommand 0x04, a length of 2 covering
        /// the id, then the id in big-endian order.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId)
        {
            var retVal = new List<byte>();
            retVal.AddRange(2.ToBigEndianBytes(1));
            retVal.Add(0x04);  // Subcmd id
            byte lengthOffset = 0x02;
            retVal.Add(lengthOffset);
            retVal.AddRange(contextId.ToBigEndianBytes());
            return retVal;
        }

        public static ushort FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 0x02)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            byte byteOffset = bytes[2];
            // Buffers shorter than 5 bytes yield id 0 rather than throwing.
            var contextId = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3);

            // Data after index 3 + length is handed on. For 02 04 02 xx xx AA, the count of 6
            // exceeds 5, so the single byte AA remains.
            remainingBytes = bytes.Count > byteOffset + 3
                ? bytes.SliceArray(byteOffset + 3, bytes.Count - (byteOffset + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return contextId;
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.LPI)
                return false;

            if (notification.EventId != SubcmdId)
                return false;

            // This overload accepts 3 argument bytes, while the raw-buffer overload below requires
            // 5.
            if (notification.ArgumentBytes.Count < 3)
                return false;

            return true;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5)
                return false;

            if (bytes[0] != 0x02)
                return false;

            if (bytes[1] != SubcmdId)
                return false;

            return true;
        }

        public override string ToString()
        {
            var outputStringBuilder = new System.Text.StringBuilder("LpiContextChangedV1Notification(");
            outputStringBuilder.Append($"SubcmdId: {SubcmdId}");
            outputStringBuilder.Append($", Length: {Length}");
            outputStringBuilder.Append($", ContextId: {ContextId}");
            outputStringBuilder.Append(")");

            return outputStringBuilder.ToString();
        }
    }
}
