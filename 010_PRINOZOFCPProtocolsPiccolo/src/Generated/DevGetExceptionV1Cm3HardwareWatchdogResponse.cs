/*
 * Reads and writes the 13-byte response in group 0x20 with exception code 1, which carries two
 * four-byte values, Pc and Lr. FromBytes validates size, Length, group and code, then returns
 * Length, pc and lr along with the bytes after the frame. The constructor copies pc and lr into
 * properties and keeps the consumed slice for GetBytes and ToString. ToBytes writes the same
 * 13-byte layout.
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
    internal class DevGetExceptionV1Cm3HardwareWatchdogResponse : IDevGetExceptionV1Cm3HardwareWatchdogResponse
    {
        /// <summary>
        /// Only the bytes of this frame, without trailing input.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV1Cm3HardwareWatchdogResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // The decoded Length goes into a local of that name. Only pc and lr are copied to
            // properties.
            var (Length, pc, lr) = FromBytes(rawBytes, out remainingBytes);
            // The slice ends where remainingBytes begins. With nothing left, the whole input is
            // this frame.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Pc = pc;
            Lr = lr;
            // These bounds cover the full uint range, which matches the four-byte fields.
            Pc.ThrowIfOutOfBounds(nameof(Pc), 0, uint.MaxValue);
            Lr.ThrowIfOutOfBounds(nameof(Lr), 0, uint.MaxValue);
        }

        // Response - Length
        public byte Length { get; }

        // Response - exceptionGroup = 32 (0x20)
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        // Response - exceptionCode = 1 (0x1)
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.HardwareWatchdog;

        // Response - pc
        public uint Pc { get; }

        // Response - lr
        public uint Lr { get; }

        /// <summary>
        /// Layout: Length 12; group 0x20 and code 1 as big-endian 16-bit values; then pc and lr as
        /// four big-endian bytes each, at offsets 5 and 9. That is 13 bytes in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint pc, uint lr)
        {
            var bytes = new List<byte>();

            // Response - Length
            byte Length = 12;
            bytes.Add(Length);

            // Response - exceptionGroup
            const int exceptionGroup = (int) ExceptionGroups.EzairoCm3;
            bytes.AddRange(exceptionGroup.ToBigEndianBytes(2));

            // Response - exceptionCode
            const int exceptionCode = (int) EzairoCm3ExceptionCodes.HardwareWatchdog;
            bytes.AddRange(exceptionCode.ToBigEndianBytes(2));

            // Response - pc
            bytes.AddRange(pc.ToBigEndianBytes(4));

            // Response - lr
            bytes.AddRange(lr.ToBigEndianBytes(4));

            if (bytes.Count < 12)
            {
                bytes.AddRange(new byte[12-bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// The minimum is thirteen bytes with Length at least 12, as lr is read from bytes 9 to 12.
        /// </summary>
        public static (byte Length, uint pc, uint lr) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var Length = bytes.Array[bytes.Offset];
            // A frame is Length + 1 bytes, so Length 12 needs 13. Larger values pass only if the
            // buffer holds them.
            if ((Length < 12) || (bytes.Count < Length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1) != 0x20)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            // The code must be 1. Any other value in this group is rejected.
            if (bytes.GetUInt16(3) != 1)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            // pc is the four bytes at offsets 5 to 8. After the 13-byte check this count test
            // always holds.
            var pc = (bytes.Count >= 9) ? bytes.GetUInt32(5) : 0;
            // Fewer than thirteen bytes are rejected above, so lr is always read here.
            var lr = (bytes.Count >= 13) ? bytes.GetUInt32(9) : 0;

            // Length is at least 12, so Length + 1 is at least 13 and always wins the Math.Max.
            // The frame is therefore Length + 1 bytes: Length 12 in 20 bytes leaves 7.
            remainingBytes = bytes.Count > Math.Max(12, Length + 1) ? bytes.Skip(Math.Max(12, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, pc, lr);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("DevGetExceptionV1Cm3HardwareWatchdogResponse(");

            // Response - Length
            stringBuilder.Append($"Length: {Length}");

            // Response - exceptionGroup = 32 (0x20)
            stringBuilder.Append($", ExceptionGroup: {ExceptionGroup}");

            // Response - exceptionCode = 1 (0x1)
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
