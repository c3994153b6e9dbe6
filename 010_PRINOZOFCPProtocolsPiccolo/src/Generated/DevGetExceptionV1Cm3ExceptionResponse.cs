/*
 * Reads and writes the five-byte response in group 0x20, where the two bytes at offset 3 carry any
 * exception code. FromBytes validates size, Length and group, and returns the code and the bytes
 * after the frame. The constructor stores the code, the Length byte and the consumed slice.
 * ToBytes writes Length 4, group 0x20 and the given code.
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
    internal class DevGetExceptionV1Cm3ExceptionResponse : IDevGetExceptionV1Cm3ExceptionResponse
    {
        /// <summary>
        /// This frame's bytes only, used by GetBytes and ToString.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV1Cm3ExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var exceptionCode = FromBytes(rawBytes, out remainingBytes);
            // The slice stops where remainingBytes begins. When nothing remains, the whole input
            // is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = rawBytes.Array[rawBytes.Offset];
            ExceptionCode = exceptionCode;
        }

        // Response - Length
        public byte Length { get; }

        // Response - exceptionGroup = 32 (0x20)
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        // Response - exceptionCode
        public EzairoCm3ExceptionCodes ExceptionCode { get; }

        public static IReadOnlyList<byte> ToBytes(EzairoCm3ExceptionCodes exceptionCode)
        {
            var bytes = new List<byte>();

            // Response - Length
            byte Length = 4;
            bytes.Add(Length);

            // Response - exceptionGroup
            const int exceptionGroup = (int) ExceptionGroups.EzairoCm3;
            bytes.AddRange(exceptionGroup.ToBigEndianBytes(2));

            // Response - exceptionCode
            bytes.AddRange(((int) exceptionCode).ToBigEndianBytes(2));

            if (bytes.Count < 5)
            {
                bytes.AddRange(new byte[5-bytes.Count]);
            }

            return bytes;
        }

        public static EzairoCm3ExceptionCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var Length = bytes.Array[bytes.Offset];
            // Length counts the bytes after itself, so a frame takes Length + 1 bytes. The buffer
            // must hold all of them.
            if ((Length < 4) || (bytes.Count < Length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            // Only the group is checked. The code that follows is not matched against a fixed
            // value.
            if (bytes.GetUInt16(1) != 0x20)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            // The size check above means this count test always holds, so the code is always read
            // from offsets 3 and 4.
            var exceptionCode = (EzairoCm3ExceptionCodes) ((bytes.Count >= 5) ? (int) bytes.GetUInt16(3) : 0);

            // Example: Length 4 in 7 bytes skips 5 and leaves 2. Length 4 in exactly 5 bytes
            // returns the shared empty segment.
            remainingBytes = bytes.Count > Math.Max(5, Length + 1) ? bytes.Skip(Math.Max(5, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return exceptionCode;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DevGetExceptionV1Cm3ExceptionResponse(");

            // Response - Length
            stringBuilder.Append($"Length: {Length}");

            // Response - exceptionGroup = 32 (0x20)
            stringBuilder.Append($", ExceptionGroup: {ExceptionGroup}");

            // Response - exceptionCode
            stringBuilder.Append($", ExceptionCode: {ExceptionCode}");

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
