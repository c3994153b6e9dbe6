/*
 * Reads and writes the nine-byte double-exception response in group 0x10, whose only variable
 * field is a previous exception code. The constructor calls FromBytes first, so a short or
 * mismatched buffer throws before any property is set. It then keeps just the bytes this frame
 * used, for GetBytes and ToString. ToBytes writes the same layout that FromBytes reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once UnusedType.Global
    internal class DevGetExceptionV1CfxDoubleExceptionResponse : IDevGetExceptionV1CfxDoubleExceptionResponse
    {
        /// <summary>
        /// Holds only this frame's bytes. Bytes that follow in the caller's buffer are left out.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV1CfxDoubleExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var previousExceptionCode = FromBytes(rawBytes, out remainingBytes);
            // If bytes remain, the slice ends where remainingBytes starts, which needs both
            // segments to index the same array. Example: 12 bytes with Length 8 leave 3 behind, so
            // 9 are kept. If nothing remains, the whole input is this frame.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            // FromBytes has already checked this byte: it is at least 8 and fits in the buffer.
            Length = rawBytes.Array[rawBytes.Offset];
            PreviousExceptionCode = previousExceptionCode;
        }

        // Response - Length
        public byte Length { get; }

        // Response - exceptionGroup = 16 (0x10)
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;

        // Response - exceptionCode = 2 (0x2)
        public static EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.Double;

        // Response - previousExceptionCode
        public EzairoCfxExceptionCodes PreviousExceptionCode { get; }

        /// <summary>
        /// Length 8 counts the bytes after itself. Group and code are big-endian 16-bit values,
        /// followed by two zero bytes, then the previous code in two big-endian bytes: nine bytes
        /// in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(EzairoCfxExceptionCodes previousExceptionCode)
        {
            var bytes = new List<byte>();

            // Response - Length
            byte Length = 8;
            bytes.Add(Length);

            // Response - exceptionGroup
            const int exceptionGroup = (int) ExceptionGroups.EzairoCfx;
            bytes.AddRange(exceptionGroup.ToBigEndianBytes(2));

            // Response - exceptionCode
            const int exceptionCode = (int) EzairoCfxExceptionCodes.Double;
            bytes.AddRange(exceptionCode.ToBigEndianBytes(2));

            // Response - Additional Bytes
            bytes.AddRange(new byte[2]);

            // Response - previousExceptionCode
            bytes.AddRange(((int) previousExceptionCode).ToBigEndianBytes(2));

            if (bytes.Count < 9)
            {
                bytes.AddRange(new byte[9-bytes.Count]);
            }

            return bytes;
        }

        public static EzairoCfxExceptionCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 9)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var Length = bytes.Array[bytes.Offset];
            // A frame takes Length + 1 bytes. So Length 20 in a 12-byte buffer is rejected here,
            // even though the nine-byte minimum passed.
            if ((Length < 8) || (bytes.Count < Length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1) != 0x10)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            if (bytes.GetUInt16(3) != 2)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            // The size check above makes this test always true, so the value is always the two
            // bytes at offset 7, after the zero bytes at 5 and 6.
            var previousExceptionCode = (bytes.Count >= 9) ? (int) bytes.GetUInt16(7) : 0;

            // The frame ends at Length + 1, and never before byte 9. Example: Length 8 in exactly
            // 9 bytes leaves nothing, so the shared empty segment is returned.
            remainingBytes = bytes.Count > Math.Max(9, Length + 1) ? bytes.Skip(Math.Max(9, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (EzairoCfxExceptionCodes) previousExceptionCode;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DevGetExceptionV1CfxDoubleExceptionResponse(");

            // Response - Length
            stringBuilder.Append($"Length: {Length}");

            // Response - exceptionGroup = 16 (0x10)
            stringBuilder.Append($", ExceptionGroup: {ExceptionGroup}");

            // Response - exceptionCode = 2 (0x2)
            stringBuilder.Append($", ExceptionCode: {ExceptionCode}");

            // Response - previousExceptionCode
            stringBuilder.Append($", PreviousExceptionCode: {PreviousExceptionCode}");

            stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
