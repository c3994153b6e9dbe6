/*
 * Five classes decode and encode variants of one length-prefixed, big-endian exception record.
 * Byte 0 holds a length that counts the bytes after it, bytes 1-2 hold an exception group, bytes
 * 3-4 hold a code, and the variant's own fields follow. In each class the static FromBytes checks
 * the minimum size and the length byte, reads fields at fixed offsets, rejects wrong fixed
 * discriminator values, and hands back the bytes that follow the record. The constructor runs
 * FromBytes, keeps the consumed slice for GetBytes and ToString, and copies the decoded fields
 * into read-only properties; ToBytes writes the same layout from plain values.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Generic variant, which takes group, code and four 32-bit arguments from the bytes and checks
    /// none of them against fixed values, so it accepts any group.
    /// </summary>
    internal class DevGetExceptionV1DefaultResponse : IDevGetExceptionV1DefaultResponse
    {
        /// <summary>
        /// Slice of the input that this record took up; GetBytes returns it and ToString prints it
        /// as hex.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Parses at the start of rawBytes and reports the bytes after this record through
        /// remainingBytes, so a caller can go on to decode whatever follows.
        /// </summary>
        public DevGetExceptionV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte _length, ExceptionGroups _exceptionGroup, ushort _exceptionCode, uint _exceptionArg1, uint _exceptionArg2, uint _exceptionArg3, uint _exceptionArg4) =
            FromBytes(rawBytes, out remainingBytes);

            // The trimmed segment is built from remainingBytes.Offset, so it assumes the remaining
            // segment points into the same array as rawBytes. When nothing remains, FromBytes has
            // shown that Count equals max(21, length+1), so the whole input is exactly this record
            // and is kept as is.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = _length;
            ExceptionGroup = _exceptionGroup;
            ExceptionCode = _exceptionCode;
            ExceptionArg1 = _exceptionArg1;
            ExceptionArg2 = _exceptionArg2;
            ExceptionArg3 = _exceptionArg3;
            ExceptionArg4 = _exceptionArg4;

            ExceptionCode.ThrowIfOutOfBounds(nameof(ExceptionCode), ushort.MinValue, ushort.MaxValue);
            ExceptionArg1.ThrowIfOutOfBounds(nameof(ExceptionArg1), uint.MinValue, uint.MaxValue);
            ExceptionArg2.ThrowIfOutOfBounds(nameof(ExceptionArg2), uint.MinValue, uint.MaxValue);
            ExceptionArg3.ThrowIfOutOfBounds(nameof(ExceptionArg3), uint.MinValue, uint.MaxValue);
            ExceptionArg4.ThrowIfOutOfBounds(nameof(ExceptionArg4), uint.MinValue, uint.MaxValue);
        }

        public byte Length { get; }
        public ExceptionGroups ExceptionGroup { get; }
        public ushort ExceptionCode { get; }
        public uint ExceptionArg1 { get; }
        public uint ExceptionArg2 { get; }
        public uint ExceptionArg3 { get; }
        public uint ExceptionArg4 { get; }

        /// <summary>
        /// Builds 21 bytes: length 0x14 (20), then group, code and the four arguments, all
        /// big-endian. That is 1+2+2+4*4 = 21, so the padding step below adds nothing for these
        /// fields.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ExceptionGroups exceptionGroup, ushort exceptionCode, uint exceptionArg1, uint exceptionArg2, uint exceptionArg3, uint exceptionArg4)
        {
            var data = new List<byte>();
            byte _length = 0x14;
            data.Add(_length);
            // The enum goes through int and is written as two bytes, matching the 16-bit read in
            // FromBytes.
            data.AddRange(((int)exceptionGroup).ToBigEndianBytes(2));
            data.AddRange(exceptionCode.ToBigEndianBytes(2));
            data.AddRange(exceptionArg1.ToBigEndianBytes(4));
            data.AddRange(exceptionArg2.ToBigEndianBytes(4));
            data.AddRange(exceptionArg3.ToBigEndianBytes(4));
            data.AddRange(exceptionArg4.ToBigEndianBytes(4));

            // Pads with zeros up to the 21 bytes that FromBytes requires at minimum.
            if (data.Count < 21)
            {
                data.AddRange(new byte[21 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the data is shorter than 21 bytes, or when the
        /// length byte is below 20 or claims more bytes than are present. Otherwise it returns the
        /// fields and the slice after the record.
        /// </summary>
        public static (byte Length, ExceptionGroups ExceptionGroup, ushort ExceptionCode, uint ExceptionArg1, uint ExceptionArg2, uint ExceptionArg3, uint ExceptionArg4) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 21)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            // The length byte does not count itself, so the record takes length+1 bytes of the
            // segment.
            var _length = bytes.Array[bytes.Offset];

            // Example: a length of 20 needs Count of at least 21, and a length of 30 needs at
            // least 31. A length byte of 19 is rejected even when enough bytes are present.
            if (_length < 20 || bytes.Count < _length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            // Count is already known to be at least 21, so each guard on this line and the next
            // five takes the reading branch, and every field comes from its fixed offset: 1, 3, 5,
            // 9, 13 and 17.
            ExceptionGroups _exceptionGroup = (ExceptionGroups)(bytes.Count >= 3 ? bytes.GetUInt16(1, isBigEndian: true) : 0);
            ushort _exceptionCode = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3, isBigEndian: true);
            uint _exceptionArg1 = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian: true);
            uint _exceptionArg2 = bytes.Count < 13 ? (uint)0 : bytes.GetUInt32(9, isBigEndian: true);
            uint _exceptionArg3 = bytes.Count < 17 ? (uint)0 : bytes.GetUInt32(13, isBigEndian: true);
            uint _exceptionArg4 = bytes.Count < 21 ? (uint)0 : bytes.GetUInt32(17, isBigEndian: true);
            // The record ends at max(21, length+1). Example: Count 30 with length 20 gives an end
            // of 21, so the last 9 bytes remain. Count 26 with length 25 gives an end of 26, which
            // is not below Count, so the shared empty array is returned.
            remainingBytes = bytes.Count > Math.Max(21, (_length + 1)) ? bytes.Skip(Math.Max(21, (_length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;

            return (_length, _exceptionGroup, _exceptionCode, _exceptionArg1, _exceptionArg2, _exceptionArg3, _exceptionArg4);
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(DevGetExceptionV1DefaultResponse) + "(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", ExceptionArg1: {ExceptionArg1}");
            sb.Append($", ExceptionArg2: {ExceptionArg2}");
            sb.Append($", ExceptionArg3: {ExceptionArg3}");
            sb.Append($", ExceptionArg4: {ExceptionArg4}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// Variant for the General group, which carries only a code. It rejects any other group value
    /// in bytes 1-2.
    /// </summary>
    internal class DevGetExceptionV1GeneralResponse : IDevGetExceptionV1GeneralResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Same flow as the other constructors, except that FromBytes returns only the code and the
        /// length is read here.
        /// </summary>
        public DevGetExceptionV1GeneralResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            GeneralExceptionCodes _exceptionCode =
            FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Taken straight from the first input byte, because FromBytes does not return it.
            // FromBytes has already checked it against the segment size.
            Length = rawBytes.Array[rawBytes.Offset];
            ExceptionCode = _exceptionCode;
        }

        public byte Length { get; }
        /// <summary>
        /// Static value that ToBytes writes and FromBytes requires, so every instance reports the
        /// General group.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.General;
        public GeneralExceptionCodes ExceptionCode { get; }

        /// <summary>
        /// Builds 5 bytes: length 4, then the General group and the code as two big-endian bytes
        /// each. The padding below only matters if the layout grows shorter than 5.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(GeneralExceptionCodes exceptionCode)
        {
            var data = new List<byte>();
            byte _length = 0x04;
            data.Add(_length);
            data.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            data.AddRange(((int)exceptionCode).ToBigEndianBytes(2));

            if (data.Count < 5)
            {
                data.AddRange(new byte[5 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// The size checks come first, so that reading the 16-bit group at offset 1 always has
        /// bytes to read.
        /// </summary>
        public static GeneralExceptionCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var _length = bytes.Array[bytes.Offset];

            // Example: a length byte of 4 needs Count of at least 5. A length of 10 needs at least
            // 11, and the record then ends at byte 11.
            if (_length < 4 || bytes.Count < _length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            // A wrong group is reported as a PiccoloProtocolCommandException, which lets callers
            // tell a different variant apart from data that is too short.
            if (bytes.GetUInt16(1, isBigEndian: true) != (ushort)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionGroup value");
            }

            // Count is at least 5 at this point, so the code is always read from offset 3.
            var _exceptionCode = (bytes.Count >= 5 ? bytes.GetUInt16(3, isBigEndian: true) : 0);
            // The record ends at max(5, length+1), and anything after that is returned as the
            // remaining segment.
            remainingBytes = bytes.Count > Math.Max(5, (_length + 1)) ? bytes.Skip(Math.Max(5, (_length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;

            return (GeneralExceptionCodes)_exceptionCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(DevGetExceptionV1GeneralResponse) + "(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// Variant for the EzairoCm3 group with code QpException and sub-type LineNumber. Its layout is
    /// group (1-2), code (3-4), a 32-bit file value (5-8), the sub-type (9-10) and a 16-bit line
    /// (11-12).
    /// </summary>
    internal class DevGetExceptionV1QpAssertionResponse : IDevGetExceptionV1QpAssertionResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Only the file value and the line come from the bytes. The group, code and sub-type are
        /// static and have already been checked by FromBytes.
        /// </summary>
        public DevGetExceptionV1QpAssertionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte _length, uint _filename, ushort _qpExceptionLine) =
            FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = _length;
            Filename = _filename;
            QpExceptionLine = _qpExceptionLine;

            Filename.ThrowIfOutOfBounds(nameof(Filename), uint.MinValue, uint.MaxValue);
            QpExceptionLine.ThrowIfOutOfBounds(nameof(QpExceptionLine), ushort.MinValue, ushort.MaxValue);
        }

        public byte Length { get; }
        /// <summary>
        /// These three static values are written by ToBytes, and FromBytes demands exactly these
        /// values at offsets 1, 3 and 9.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;
        public static EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.LineNumber;
        public uint Filename { get; }
        public ushort QpExceptionLine { get; }

        /// <summary>
        /// Builds 13 bytes with length 0x0c (12): 1+2+2+4+2+2 = 13.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint filename, ushort qpExceptionLine)
        {
            var data = new List<byte>();
            byte _length = 0x0c;
            data.Add(_length);
            data.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            data.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));
            data.AddRange(filename.ToBigEndianBytes(4));
            data.AddRange(((int)QpExceptionType).ToBigEndianBytes(2));
            data.AddRange(qpExceptionLine.ToBigEndianBytes(2));

            if (data.Count < 13)
            {
                data.AddRange(new byte[13 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// The checks run in this order: size, length byte, group, code, then sub-type. The first
        /// mismatch throws, and the later fields are not read.
        /// </summary>
        public static (byte Length, uint Filename, ushort QpExceptionLine) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var _length = bytes.Array[bytes.Offset];

            // Example: a length of 12 needs 13 bytes, the minimum that is always required.
            if (_length < 12 || bytes.Count < _length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1, isBigEndian: true) != (ushort)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionGroup value");
            }

            if (bytes.GetUInt16(3, isBigEndian: true) != (ushort)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionCode value");
            }

            // Count is at least 13 here, so the file value is always read from offset 5.
            uint _filename = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian: true);

            // This sub-type check is the only thing that separates this layout from the ErrorId
            // variant, which has the same shape.
            if (bytes.GetUInt16(9, isBigEndian: true) != (ushort)QpExceptionType)
            {
                throw new PiccoloProtocolCommandException($"Unexpected qpExceptionType value");
            }

            var _qpExceptionLine = bytes.Count < 13 ? (ushort)0 : bytes.GetUInt16(11, isBigEndian: true);
            // The record ends at max(13, length+1), so a length byte above 12 also skips the extra
            // bytes it declares.
            remainingBytes = bytes.Count > Math.Max(13, (_length + 1)) ? bytes.Skip(Math.Max(13, (_length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;

            return (_length, _filename, _qpExceptionLine);
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(DevGetExceptionV1QpAssertionResponse) + "(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", Filename: {Filename}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpExceptionLine: {QpExceptionLine}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// Same byte layout as the LineNumber variant, but the sub-type must be ErrorId. The last two
    /// bytes are read as a QpErrorIds value instead of a line number.
    /// </summary>
    internal class DevGetExceptionV1QpErrorResponse : IDevGetExceptionV1QpErrorResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// The file value and the error id are decoded from the bytes. The three static
        /// discriminators do not vary per instance.
        /// </summary>
        public DevGetExceptionV1QpErrorResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte _length, uint _filename, QpErrorIds _qpErrorId) =
            FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = _length;
            Filename = _filename;
            QpErrorId = _qpErrorId;

            Filename.ThrowIfOutOfBounds(nameof(Filename), uint.MinValue, uint.MaxValue);
        }

        public byte Length { get; }
        /// <summary>
        /// Fixed group, code and sub-type, which both ToBytes and FromBytes use.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;
        public static EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.ErrorId;
        public uint Filename { get; }
        public QpErrorIds QpErrorId { get; }

        /// <summary>
        /// Builds 13 bytes with length 12. The error id goes through int and is written as two
        /// big-endian bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint filename, QpErrorIds qpErrorId)
        {
            var data = new List<byte>();
            byte _length = 0x0c;
            data.Add(_length);
            data.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            data.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));
            data.AddRange(filename.ToBigEndianBytes(4));
            data.AddRange(((int)QpExceptionType).ToBigEndianBytes(2));
            data.AddRange(((int)qpErrorId).ToBigEndianBytes(2));

            if (data.Count < 13)
            {
                data.AddRange(new byte[13 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// Uses the same size checks and discriminator order as the LineNumber variant, with
        /// ErrorId expected at offset 9.
        /// </summary>
        public static (byte Length, uint Filename, QpErrorIds QpErrorId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var _length = bytes.Array[bytes.Offset];

            if (_length < 12 || bytes.Count < _length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1, isBigEndian: true) != (ushort)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionGroup value");
            }

            if (bytes.GetUInt16(3, isBigEndian: true) != (ushort)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionCode value");
            }

            uint _filename = bytes.Count < 9 ? (uint)0 : bytes.GetUInt32(5, isBigEndian: true);

            // Data whose sub-type is LineNumber fails here with a PiccoloProtocolCommandException.
            if (bytes.GetUInt16(9, isBigEndian: true) != (ushort)QpExceptionType)
            {
                throw new PiccoloProtocolCommandException($"Unexpected qpExceptionType value");
            }

            // Count is at least 13, so the id is always read from offset 11. The cast to
            // QpErrorIds keeps the raw value even when it matches no named member.
            QpErrorIds _qpErrorId = (QpErrorIds)(bytes.Count >= 13 ? bytes.GetUInt16(11, isBigEndian: true) : 0);
            // Anything past max(13, length+1) is returned as the remaining segment, as in the
            // other variants.
            remainingBytes = bytes.Count > Math.Max(13, (_length + 1)) ? bytes.Skip(Math.Max(13, (_length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;

            return (_length, _filename, _qpErrorId);
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(DevGetExceptionV1QpErrorResponse) + "(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", Filename: {Filename}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpErrorId: {QpErrorId}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

    /// <summary>
    /// Variant for the EzairoCm3 group with code QpException that reads the sub-type from the bytes
    /// instead of requiring one. It takes the 16-bit value at offset 11 as a plain code, and it
    /// does not read bytes 5-8.
    /// </summary>
    internal class DevGetExceptionV1QpExceptionResponse : IDevGetExceptionV1QpExceptionResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Group and code are fixed and checked. Sub-type and code are decoded per instance.
        /// </summary>
        public DevGetExceptionV1QpExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte _length, EzairoCm3QpExceptionTypes _qpExceptionType, ushort _qpExceptionCode) =
            FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = _length;
            QpExceptionType = _qpExceptionType;
            QpExceptionCode = _qpExceptionCode;

            QpExceptionCode.ThrowIfOutOfBounds(nameof(QpExceptionCode), ushort.MinValue, ushort.MaxValue);
        }

        public byte Length { get; }
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;
        /// <summary>
        /// Unlike the two variants above, this property is an instance value taken from offset 9.
        /// </summary>
        public EzairoCm3QpExceptionTypes QpExceptionType { get; }
        public ushort QpExceptionCode { get; }

        /// <summary>
        /// Builds 13 bytes with length 12. Four zero bytes fill offsets 5-8, where the other
        /// QpException variants keep the file value.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode)
        {
            var data = new List<byte>();
            byte _length = 0x0c;
            data.Add(_length);
            data.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            data.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));
            data.AddRange(new byte[4]);
            data.AddRange(((int)qpExceptionType).ToBigEndianBytes(2));
            data.AddRange(qpExceptionCode.ToBigEndianBytes(2));

            if (data.Count < 13)
            {
                data.AddRange(new byte[13 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// Group and code must match the static values, but any sub-type value is accepted.
        /// </summary>
        public static (byte Length, EzairoCm3QpExceptionTypes QpExceptionType, ushort QpExceptionCode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");
            }

            var _length = bytes.Array[bytes.Offset];

            if (_length < 12 || bytes.Count < _length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");
            }

            if (bytes.GetUInt16(1, isBigEndian: true) != (ushort)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionGroup value");
            }

            if (bytes.GetUInt16(3, isBigEndian: true) != (ushort)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException($"Unexpected exceptionCode value");
            }

            // Count is at least 13, so the sub-type is always read from offset 9 and the code from
            // offset 11. Because the sub-type is not checked, bytes that fit the LineNumber or
            // ErrorId variant also decode here.
            var _qpExceptionType = (EzairoCm3QpExceptionTypes)(bytes.Count >= 11 ? bytes.GetUInt16(9, isBigEndian: true) : 0);
            var _qpExceptionCode = bytes.Count < 13 ? (ushort)0 : bytes.GetUInt16(11, isBigEndian: true);
            // The record ends at max(13, length+1), and the bytes after it are returned.
            remainingBytes = bytes.Count > Math.Max(13, (_length + 1)) ? bytes.Skip(Math.Max(13, (_length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;

            return (_length, _qpExceptionType, _qpExceptionCode);
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(DevGetExceptionV1QpExceptionResponse) + "(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpExceptionCode: {QpExceptionCode}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Returns only the slice that this record took up, not the trailing bytes of the original
        /// input.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }

}
