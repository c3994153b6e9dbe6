/*
 * Parses and builds a fixed 13-byte exception record: a length byte of at least 12, a 16-bit group
 * fixed at 32, a 16-bit code fixed at 4, four reserved bytes, then a 16-bit QP exception type and
 * a 16-bit QP exception code. The constructor runs FromBytes over a buffer and keeps only the
 * bytes it consumed, for GetBytes and ToString. It hands whatever follows back to the caller, so
 * further records can be parsed from the same buffer. ToBytes writes the same layout in the other
 * direction, with every 16-bit value high byte first.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2QpExceptionResponse : IDevGetExceptionV2QpExceptionResponse
    {
        /// <summary>
        /// remainingBytes receives whatever follows this record, or an empty segment when nothing
        /// follows, so a caller can parse records one after another.
        /// </summary>
        public DevGetExceptionV2QpExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (Length, QpExceptionType, QpExceptionCode) = FromBytes(rawBytes, out remainingBytes);
            // Keeps just this record's bytes. With a 16-byte input at offset 0 and a length byte
            // of 12, the remainder starts at offset 13, so the stored slice is 13 bytes. With no
            // remainder the whole input is kept. The subtraction assumes the remainder is a later
            // window over the same array.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            this.Length = Length;
            this.QpExceptionType = QpExceptionType;
            this.QpExceptionCode = QpExceptionCode;
            this.QpExceptionCode.ThrowIfOutOfBounds(nameof(QpExceptionCode), 0, 65535);
        }

        public byte Length { get; }
        public EzairoCm3QpExceptionTypes QpExceptionType { get; }

        public ushort QpExceptionCode { get; }
        private readonly ArraySegment<byte> _rawBytes;

        public static IReadOnlyList<byte> ToBytes(EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode)
        {
            var bytes = new List<byte>();
            // The length byte counts the bytes after itself: 2 + 2 + 4 + 2 + 2 = 12, making 13
            // bytes in all.
            const byte length = 12;
            bytes.Add(length);
            // Group 32 and code 4 are the header values that FromBytes checks on the way back in.
            bytes.AddRange(32.ToBigEndianBytes(2));
            bytes.AddRange(4.ToBigEndianBytes(2));
            bytes.AddRange(new byte[4]);  // 4 reserved bytes
            bytes.AddRange(((int)qpExceptionType).ToBigEndianBytes(2));
            bytes.AddRange(qpExceptionCode.ToBigEndianBytes(2));
            // pad to ensure command is 13 bytes
            if (bytes.Count < 13) bytes.AddRange(new byte[13 - bytes.Count]);
            return bytes;
        }

        public static (byte Length, EzairoCm3QpExceptionTypes QpExceptionType, ushort QpExceptionCode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13) throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for DevGetExceptionV2");
            var length = bytes.Array[bytes.Offset];
            // The length byte must cover the full 12-byte body, and the buffer must hold that many
            // bytes after it. For example, a length of 20 needs at least 21 bytes.
            if (length < 12 || bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetExceptionV2");
            var exceptionGroup = bytes.GetUInt16(1, true);
            if (exceptionGroup != 32)
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            var exceptionCode = bytes.GetUInt16(3, true);
            if (exceptionCode != 4)
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            // The type comes from offsets 9-10 and the code from 11-12, the positions ToBytes
            // writes after the reserved bytes at 5-8.
            var qpExceptionType = (EzairoCm3QpExceptionTypes)(bytes.Count < 11 ? 0 : bytes.GetUInt16(9, true));
            var qpExceptionCode = bytes.Count < 13 ? (ushort)0 : bytes.GetUInt16(11, true);
            // Consumes whichever is larger, the fixed 13 bytes or the declared length plus its
            // prefix. With length 12 and 16 bytes given, the last 3 bytes are returned. With
            // length 20, bytes 13 to 20 are skipped as well.
            remainingBytes = bytes.Count > Math.Max(13, length + 1) ? bytes.Skip(Math.Max(13, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, qpExceptionType, qpExceptionCode);
        }

        #region Object Overrides

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(DevGetExceptionV2QpExceptionResponse)}(");
            sb.Append($"{nameof(Length)}: {Length}");
            sb.Append($", {nameof(ExceptionGroup)}: {ExceptionGroup}");
            sb.Append($", {nameof(ExceptionCode)}: {ExceptionCode}");
            sb.Append($", {nameof(QpExceptionType)}: {QpExceptionType}");
            sb.Append($", {nameof(QpExceptionCode)}: {QpExceptionCode}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;


        /// <summary>
        /// These two are static and fixed, so ToString prints them rather than values read from
        /// this instance's bytes.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;

        #endregion
    }
}
