/*
 * Handles the DevGetExceptionV2 record whose group word is 32, code word 4 and type word 0,
 * carrying a 32-bit Filename and a 16-bit QpExceptionLine. FromBytes checks the three fixed words
 * in order and throws on the first mismatch, then reads the two variable fields. The constructor
 * keeps the consumed slice and passes trailing bytes out through remainingBytes. ToBytes writes
 * the static group, code and type properties into the same slots, so encoding and decoding share
 * one 13-byte layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2QpAssertionResponse  : IDevGetExceptionV2QpAssertionResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2QpAssertionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, uint filename, ushort qpExceptionLine) = FromBytes(rawBytes, out remainingBytes);
            // The slice ends where remainingBytes begins, or is the whole input when nothing is
            // left over.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = length;
            Filename = filename;
            QpExceptionLine = qpExceptionLine;
            
            Filename.ThrowIfOutOfBounds(nameof(Filename), 0u, 0xffffffff);
            QpExceptionLine.ThrowIfOutOfBounds(nameof(QpExceptionLine), (ushort)0, (ushort)0xffff);
        }

        public byte Length { get; }

        /// <summary>
        /// The group, code and type are fixed for this record shape, so they are static rather than
        /// decoded per instance.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;

        public static EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.LineNumber;

        public uint Filename { get; }

        public ushort QpExceptionLine { get; }

        public static IReadOnlyList<byte> ToBytes(uint filename, ushort qpExceptionLine)
        {
            var arrayList = new List<byte>();
            // The content is group, code, Filename, type and line: 2 + 2 + 4 + 2 + 2 = 12 bytes,
            // which makes a 13-byte record.
            const byte fixedContentLength = 12;
            arrayList.Add(fixedContentLength);
            arrayList.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            arrayList.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));
            arrayList.AddRange(filename.ToBigEndianBytes(4));
            arrayList.AddRange(((int)QpExceptionType).ToBigEndianBytes(2));
            arrayList.AddRange(qpExceptionLine.ToBigEndianBytes(2));
            if (arrayList.Count < 13)
            {
                arrayList.AddRange(new byte[13-arrayList.Count]);
            }

            return arrayList;
        }

        public static (byte length, uint filename, ushort qpExceptionLine) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for DevGetExceptionV2");
            }
            
            var contentLength = bytes.Array[bytes.Offset];
            // The length byte must be at least 12 and fit within the input; for example, length 14
            // with 13 bytes throws.
            if (contentLength < 12 || bytes.Count < contentLength + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetExceptionV2");
            }
            
            // The group at offset 1 must be 32 and the code at offset 3 must be 4; either mismatch
            // throws before any variable field is read.
            if (bytes.GetUInt16(1, true) != 32)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }
    
            if (bytes.GetUInt16(3, true) != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }
    
            uint filename = bytes.Count < 9 ? 0u : bytes.GetUInt32(5, true);
            // The type word at offset 9 must be 0. The QpError record uses 1 in this slot, so this
            // check is what tells the two shapes apart.
            if (bytes.GetUInt16(9, true) != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected qpExceptionType value");
            }
    
            // The line sits at offsets 11 and 12, the last two bytes of the minimum record.
            ushort qpExceptionLine = bytes.Count < 13 ? (ushort)0 : bytes.GetUInt16(11, true);
            // Trailing data begins at the larger of 13 and length + 1; for example, 20 bytes with
            // length 14 leave 5 bytes starting at offset 15.
            if (bytes.Count > Math.Max(13, contentLength + 1))
            {
                remainingBytes = bytes.Skip(Math.Max(13,contentLength + 1));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (contentLength, filename, qpExceptionLine);
        }
        
        public override string ToString()
        {
            var returnvalue = new StringBuilder("DevGetExceptionV2QpAssertionResponse(");
            returnvalue.Append($"Length: {Length}");
            returnvalue.Append($", ExceptionGroup: {ExceptionGroup}");
            returnvalue.Append($", ExceptionCode: {ExceptionCode}");
            returnvalue.Append($", Filename: {Filename}");
            returnvalue.Append($", QpExceptionType: {QpExceptionType}");
            returnvalue.Append($", QpExceptionLine: {QpExceptionLine}");
            returnvalue.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            returnvalue.Append(")");
            return returnvalue.ToString();
        }
        
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
