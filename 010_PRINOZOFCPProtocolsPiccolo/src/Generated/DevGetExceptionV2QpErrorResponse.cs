/*
 * Handles the DevGetExceptionV2 record whose group word is 32, code word 4 and type word 1,
 * carrying a 32-bit Filename and a 16-bit error id read as QpErrorIds. It shares the 13-byte
 * layout of the QpAssertion record and differs only in the type word and in how the last field is
 * read. FromBytes validates the fixed words and throws on the first mismatch. The constructor
 * keeps the consumed slice and passes trailing bytes out through remainingBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2QpErrorResponse  : IDevGetExceptionV2QpErrorResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2QpErrorResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, uint filename, QpErrorIds qpErrorId) = FromBytes(rawBytes, out remainingBytes);
            // Covers the bytes from the start of rawBytes up to where remainingBytes begins, or
            // the whole input when nothing is left over.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = length;
            Filename = filename;
            QpErrorId = qpErrorId;
            
            Filename.ThrowIfOutOfBounds(nameof(Filename), 0u, 0xffffffff);
        }

        public byte Length { get; }

        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;

        /// <summary>
        /// This value is fixed for this record shape; ToBytes writes it at offset 9, and FromBytes
        /// expects 1 there.
        /// </summary>
        public static EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.ErrorId;

        public uint Filename { get; }

        public QpErrorIds QpErrorId { get; }

        public static IReadOnlyList<byte> ToBytes(uint filename, QpErrorIds qpErrorId)
        {
            var arrayList = new List<byte>();
            // The content is group, code, Filename, type and error id: 2 + 2 + 4 + 2 + 2 = 12
            // bytes.
            const byte fixedContentLength = 12;
            arrayList.Add(fixedContentLength);
            arrayList.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            arrayList.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));
            arrayList.AddRange(filename.ToBigEndianBytes(4));
            arrayList.AddRange(((int)QpExceptionType).ToBigEndianBytes(2));
            arrayList.AddRange(((int)qpErrorId).ToBigEndianBytes(2));
            if (arrayList.Count < 13)
            {
                arrayList.AddRange(new byte[13-arrayList.Count]);
            }

            return arrayList;
        }

        public static (byte length, uint filename, QpErrorIds qpErrorId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for DevGetExceptionV2");
            }
            
            var contentLength = bytes.Array[bytes.Offset];
            // The length byte must be at least 12 and fit in the input; for example, length 12
            // with exactly 13 bytes passes and leaves nothing over.
            if (contentLength < 12 || bytes.Count < contentLength + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetExceptionV2");
            }
            
            // The group at offset 1 must be 32 and the code at offset 3 must be 4; either mismatch
            // throws.
            if (bytes.GetUInt16(1, true) != 32)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }
    
            if (bytes.GetUInt16(3, true) != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }
    
            uint filename = bytes.Count < 9 ? 0u : bytes.GetUInt32(5, true);
            // Type word 1 marks this shape; a 0 here throws, which keeps QpAssertion records out
            // of this type.
            if (bytes.GetUInt16(9, true) != 1)
            {
                throw new PiccoloProtocolCommandException("Unexpected qpExceptionType value");
            }
    
            // The error id is cast without checking that it names a defined QpErrorIds member.
            var qpErrorId = (QpErrorIds)(bytes.Count < 13 ? 0 : bytes.GetUInt16(11, true));
            // Trailing data begins at the larger of 13 and length + 1; for example, 16 bytes with
            // length 12 leave 3 bytes starting at offset 13.
            if (bytes.Count > Math.Max(13, contentLength + 1))
            {
                remainingBytes = bytes.Skip(Math.Max(13,contentLength + 1));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (contentLength, filename, qpErrorId);
        }
        
        public override string ToString()
        {
            var returnvalue = new StringBuilder("DevGetExceptionV2QpErrorResponse(");
            returnvalue.Append($"Length: {Length}");
            returnvalue.Append($", ExceptionGroup: {ExceptionGroup}");
            returnvalue.Append($", ExceptionCode: {ExceptionCode}");
            returnvalue.Append($", Filename: {Filename}");
            returnvalue.Append($", QpExceptionType: {QpExceptionType}");
            returnvalue.Append($", QpErrorId: {QpErrorId}");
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
