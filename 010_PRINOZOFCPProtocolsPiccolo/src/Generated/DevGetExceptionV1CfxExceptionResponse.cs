/*
 * Reads and writes the 13-byte exception response in group 0x10 that carries any exception code
 * plus two three-byte values, Pc and Lr. The constructor runs FromBytes first and copies the
 * returned tuple into properties. It keeps the consumed slice for GetBytes and ToString, and
 * range-checks Pc and Lr last. ToBytes writes the layout FromBytes reads.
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
    internal class DevGetExceptionV1CfxExceptionResponse : IDevGetExceptionV1CfxExceptionResponse
    {
        /// <summary>
        /// Only this frame's bytes, without anything that follows in the caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV1CfxExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, exceptionCode, pc, lr) = FromBytes(rawBytes, out remainingBytes);
            Length = length;
            // The slice ends where remainingBytes begins, which needs both segments to share one
            // array. With nothing left, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            ExceptionCode = exceptionCode;
            Pc = pc;
            Lr = lr;
            // 16777215 is 0xFFFFFF, the largest value three bytes hold, which matches the width of
            // the pc and lr fields.
            Pc.ThrowIfOutOfBounds(nameof(Pc), 0, 16777215);
            Lr.ThrowIfOutOfBounds(nameof(Lr), 0, 16777215);
        }

        // Response - Length
        public byte Length { get; }
        // Response - exceptionGroup = 16 (0x10)
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;
        // Response - exceptionCode
        public EzairoCfxExceptionCodes ExceptionCode { get; }
        // Response - pc
        public uint Pc { get; }
        // Response - lr
        public uint Lr { get; }

        /// <summary>
        /// Layout: Length 12; group and code as big-endian 16-bit values; pc in three bytes at
        /// offset 5; one zero byte at offset 8; lr in three bytes at offset 9.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(EzairoCfxExceptionCodes exceptionCode, uint pc, uint lr)
        {
            var bytes = new List<byte>();

            // Response - Length
            byte Length = 12;
            bytes.Add(Length);

            // Response - exceptionGroup
            const int exceptionGroup = (int) ExceptionGroups.EzairoCfx;
            bytes.AddRange(exceptionGroup.ToBigEndianBytes(2));

            // Response - exceptionCode
            bytes.AddRange(((int) exceptionCode).ToBigEndianBytes(2));

            // Response - pc
            bytes.AddRange(pc.ToBigEndianBytes(3));

            // Response - Additional Bytes
            bytes.Add(0);

            // Response - lr
            bytes.AddRange(lr.ToBigEndianBytes(3));

            // The fields take 12 bytes, so one zero byte is added here. That brings the total to
            // 13, which equals Length + 1 and is the minimum FromBytes accepts.
            if (bytes.Count < 13)
            {
                bytes.AddRange(new byte[13-bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Only the group is checked. Any 16-bit code is cast to EzairoCfxExceptionCodes as it is.
        /// </summary>
        public static (byte Length, EzairoCfxExceptionCodes exceptionCode, uint pc, uint lr) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var Length = bytes.Array[bytes.Offset];
            if ((Length < 12) || (bytes.Count < Length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1) != 0x10)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            // Once the 13-byte check has passed, all three count tests hold, so every field is
            // read from the buffer.
            var exceptionCode = (EzairoCfxExceptionCodes) ((bytes.Count >= 5) ? (int) bytes.GetUInt16(3) : 0);
            var pc = (bytes.Count >= 8) ? bytes.GetUInt24(5) : 0;
            var lr = (bytes.Count >= 12) ? bytes.GetUInt24(9) : 0;

            // Example: Length 12 in 16 bytes skips 13 and leaves 3. Length 14 in the same buffer
            // skips 15 and leaves 1.
            remainingBytes = bytes.Count > Math.Max(13, Length + 1) ? bytes.Skip(Math.Max(13, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, exceptionCode, pc, lr);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DevGetExceptionV1CfxExceptionResponse(");

            // Response - Length
            stringBuilder.Append($"Length: {Length}");

            // Response - exceptionGroup = 16 (0x10)
            stringBuilder.Append($", ExceptionGroup: {ExceptionGroup}");

            // Response - exceptionCode
            stringBuilder.Append($", ExceptionCode: {ExceptionCode}");

            // Response - pc
            stringBuilder.Append($", Pc: {Pc}");

            // Response - lr
            stringBuilder.Append($", Lr: {Lr}");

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
