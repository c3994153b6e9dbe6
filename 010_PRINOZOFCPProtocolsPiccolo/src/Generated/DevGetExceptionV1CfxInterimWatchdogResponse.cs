/*
 * Checks and builds the five-byte response in group 0x10 with exception code 0x10, which has no
 * payload. FromBytes throws on a wrong size, Length, group or code, and reports the bytes after
 * the frame. The constructor calls it, then stores the consumed slice and the Length byte. Decoded
 * instances can differ only in Length and raw bytes.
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
    internal class DevGetExceptionV1CfxInterimWatchdogResponse : IDevGetExceptionV1CfxInterimWatchdogResponse
    {
        /// <summary>
        /// Only the bytes this frame consumed. Trailing input is excluded.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV1CfxInterimWatchdogResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            // If bytes follow, the slice ends at the start of remainingBytes. Otherwise the whole
            // input is this frame.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = rawBytes.Array[rawBytes.Offset];
        }

        // Response - Length
        public byte Length { get; }

        // Response - exceptionGroup = 16 (0x10)
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;

        // Response - exceptionCode = 16 (0x10)
        public static EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.InterimWatchdog;

        /// <summary>
        /// Five bytes: Length 4, then group and code, each written as the big-endian 16-bit value
        /// 0x0010.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();

            // Response - Length
            byte Length = 4;
            bytes.Add(Length);

            // Response - exceptionGroup
            const int exceptionGroup = (int) ExceptionGroups.EzairoCfx;
            bytes.AddRange(exceptionGroup.ToBigEndianBytes(2));

            // Response - exceptionCode
            const int exceptionCode = (int) EzairoCfxExceptionCodes.InterimWatchdog;
            bytes.AddRange(exceptionCode.ToBigEndianBytes(2));

            if (bytes.Count < 5)
            {
                bytes.AddRange(new byte[5-bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns nothing, because group and code are fixed and there is no field to extract. It
        /// only throws on a mismatch and sets remainingBytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var Length = bytes.Array[bytes.Offset];
            // A Length above 4 is accepted. Its extra bytes count as part of this frame, so Length
            // 6 in 9 bytes consumes 7 and leaves 2.
            if ((Length < 4) || (bytes.Count < Length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1) != 0x10)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            // The expected value is 0x10, the same as the group, but read from offset 3.
            if (bytes.GetUInt16(3) != 0x10)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            remainingBytes = bytes.Count > Math.Max(5, Length + 1) ? bytes.Skip(Math.Max(5, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DevGetExceptionV1CfxInterimWatchdogResponse(");

            // Response - Length
            stringBuilder.Append($"Length: {Length}");

            // Response - exceptionGroup = 16 (0x10)
            stringBuilder.Append($", ExceptionGroup: {ExceptionGroup}");

            // Response - exceptionCode = 16 (0x10)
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
