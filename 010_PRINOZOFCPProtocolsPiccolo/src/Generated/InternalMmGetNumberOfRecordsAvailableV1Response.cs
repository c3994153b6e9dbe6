/*
 * Decodes and encodes the reply to the V1 record-count request, a length-prefixed block with a
 * sequence-present flag and a 16-bit record count. The constructor runs FromBytes, keeps only the
 * bytes that belong to this reply for GetBytes and ToString, and checks the count's range. ToBytes
 * builds the same layout in the other direction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalMmGetNumberOfRecordsAvailableV1Response : IInternalMmGetNumberOfRecordsAvailableV1Response
    {
        /// <summary>
        /// Covers only this reply's bytes, not any trailing data returned in remainingBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public InternalMmGetNumberOfRecordsAvailableV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var collectBytes = FromBytes(rawBytes, out remainingBytes);
            // When data follows, the stored segment stops where the remainder begins; with no
            // remainder the whole input is kept. Example: the five bytes 03 01 00 05 AA give a
            // remainder of AA and a stored segment of the first four bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;
            (
                _,
                SequencePresent,
                NumberOfRecordsAvailable
            ) = collectBytes;
            NumberOfRecordsAvailable.ThrowIfOutOfBounds(nameof(NumberOfRecordsAvailable), 0, 65535);
        }

        public byte Length { get; }
        public bool SequencePresent { get; }
        public ushort NumberOfRecordsAvailable { get; }

        public static IReadOnlyList<byte> ToBytes(bool sequencePresent, ushort numberOfRecordsAvailable)
        {
            var bytes = new List<byte>();
            // The length byte counts the bytes after it: one flag byte and two count bytes, so
            // ToBytes(true, 5) yields 03 01 00 05.
            const byte Length = 3;
            bytes.Add(Length);
            var sequencePresentByte = new byte();
            if (sequencePresent)
            {
                sequencePresentByte |= 1;
            }
            bytes.Add(sequencePresentByte);

            bytes.AddRange(numberOfRecordsAvailable.ToBigEndianBytes(2));
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }

        public static (byte Length, bool SequencePresent, ushort NumberOfRecordsAvailable) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the length byte is strictly required. The declared length must then fit in the
            // data, so a length of 3 needs at least 4 bytes.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmGetNumberOfRecordsAvailableV1");
            }
            var index0 = bytes.Array[bytes.Offset];
            if (bytes.Count < index0 + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for MmGetNumberOfRecordsAvailableV1");
            }
            // Fields beyond the data are not an error: with fewer than 2 bytes the flag reads
            // false, and with fewer than 4 the count reads 0.
            var sequencePresent = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 1) != 0;

            var numberOfRecordsAvailable = bytes.Count < 4 ? default : bytes.GetUInt16(2);

            // At least the length byte is consumed, even when the declared length is 0. Everything
            // past length + 1 bytes is returned as the remainder.
            remainingBytes = bytes.Count > Math.Max(1, index0 + 1) ? bytes.Skip(Math.Max(1, index0 + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return
            (
                index0,
                sequencePresent,
                numberOfRecordsAvailable
            );
        }

        public override string ToString()
        {
            var sb = new StringBuilder("MmGetNumberOfRecordsAvailableV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", SequencePresent: {SequencePresent}");
            sb.Append($", NumberOfRecordsAvailable: {NumberOfRecordsAvailable}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
