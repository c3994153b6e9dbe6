/*
 * Decodes and encodes one DevGetExceptionV2 record in its generic layout: a length byte, a 16-bit
 * group, a 16-bit code and four 32-bit arguments, which ToBytes writes big-endian. The constructor
 * runs FromBytes on the raw segment and keeps only the slice it consumed as _rawBytes. It passes
 * the rest out through remainingBytes, so a caller can keep parsing after this record. GetBytes
 * and ToString expose that slice. Unlike the General and QP record types, this one accepts any
 * group value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2DefaultResponse  : IDevGetExceptionV2DefaultResponse
    {
        /// <summary>
        /// Holds only the bytes this record consumed, never the trailing data, so GetBytes returns
        /// exactly one record.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, ExceptionGroups exceptionGroup, ushort exceptionCode, uint exceptionArg1, uint exceptionArg2, uint exceptionArg3, uint exceptionArg4) = FromBytes(rawBytes, out remainingBytes);
            // When bytes are left over, the slice runs from the start of rawBytes up to where
            // remainingBytes begins. For example, 30 input bytes with length byte 23 leave a
            // remainder at offset 24, so _rawBytes is 24 bytes. When nothing is left over, the
            // whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = length;
            ExceptionGroup = exceptionGroup;
            ExceptionCode = exceptionCode;
            ExceptionArg1 = exceptionArg1;
            ExceptionArg2 = exceptionArg2;
            ExceptionArg3 = exceptionArg3;
            ExceptionArg4 = exceptionArg4;
            
            ExceptionCode.ThrowIfOutOfBounds(nameof(ExceptionCode), (ushort)0, (ushort)0xffff);
            ExceptionArg1.ThrowIfOutOfBounds(nameof(ExceptionArg1), 0u, 0xffffffff);
            ExceptionArg2.ThrowIfOutOfBounds(nameof(ExceptionArg2), 0u, 0xffffffff);
            ExceptionArg3.ThrowIfOutOfBounds(nameof(ExceptionArg3), 0u, 0xffffffff);
            ExceptionArg4.ThrowIfOutOfBounds(nameof(ExceptionArg4), 0u, 0xffffffff);
        }

        /// <summary>
        /// This is the length byte as received, and it can exceed 20 when the reply carries more
        /// content than is decoded.
        /// </summary>
        public byte Length { get; }

        public ExceptionGroups ExceptionGroup { get; }

        public ushort ExceptionCode { get; }

        public uint ExceptionArg1 { get; }

        public uint ExceptionArg2 { get; }

        public uint ExceptionArg3 { get; }

        public uint ExceptionArg4 { get; }

        public static IReadOnlyList<byte> ToBytes(ExceptionGroups exceptionGroup, ushort exceptionCode, uint exceptionArg1, uint exceptionArg2, uint exceptionArg3, uint exceptionArg4)
        {
            var arrayList = new List<byte>();
            // The length byte counts the content after itself: 2 + 2 + 4 × 4 = 20, which gives a
            // 21-byte record.
            const byte fixedContentLength = 20;
            arrayList.Add(fixedContentLength);
            arrayList.AddRange(((int)exceptionGroup).ToBigEndianBytes(2));
            arrayList.AddRange(exceptionCode.ToBigEndianBytes(2));
            arrayList.AddRange(exceptionArg1.ToBigEndianBytes(4));
            arrayList.AddRange(exceptionArg2.ToBigEndianBytes(4));
            arrayList.AddRange(exceptionArg3.ToBigEndianBytes(4));
            arrayList.AddRange(exceptionArg4.ToBigEndianBytes(4));
            if (arrayList.Count < 21)
            {
                arrayList.AddRange(new byte[21-arrayList.Count]);
            }

            return arrayList;
        }

        public static (byte length, ExceptionGroups exceptionGroup, ushort exceptionCode, uint exceptionArg1, uint exceptionArg2, uint exceptionArg3, uint exceptionArg4) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // 21 bytes is the minimum, one length byte plus 20 content bytes; shorter input throws
            // before any field is read.
            if (bytes.Count < 21)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for DevGetExceptionV2");
            }
            
            var contentLength = bytes.Array[bytes.Offset];
            // The length byte must be at least 20 and must not claim more bytes than are present;
            // for example, length 30 with 25 bytes throws.
            if (contentLength < 20 || bytes.Count < contentLength + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetExceptionV2");
            }
            
            // Offsets match ToBytes: the group is at 1, the code at 3 and the arguments at 5, 9,
            // 13 and 17. The group is cast without being checked against known values.
            var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1, true);
            ushort exceptionCode = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3, true);
            uint exceptionArg1 = bytes.Count < 9 ? 0u : bytes.GetUInt32(5, true);
            uint exceptionArg2 = bytes.Count < 13 ? 0u : bytes.GetUInt32(9, true);
            uint exceptionArg3 = bytes.Count < 17 ? 0u : bytes.GetUInt32(13, true);
            uint exceptionArg4 = bytes.Count < 21 ? 0u : bytes.GetUInt32(17, true);
            // The record ends at the larger of 21 and length + 1, so content past offset 20 is
            // skipped without being decoded. For example, 30 bytes with length 23 leave 6 bytes
            // starting at offset 24.
            if (bytes.Count > Math.Max(21, contentLength + 1))
            {
                remainingBytes = bytes.Skip(Math.Max(21,contentLength + 1));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (contentLength, exceptionGroup, exceptionCode, exceptionArg1, exceptionArg2, exceptionArg3, exceptionArg4);
        }
        
        public override string ToString()
        {
            var returnvalue = new StringBuilder("DevGetExceptionV2DefaultResponse(");
            returnvalue.Append($"Length: {Length}");
            returnvalue.Append($", ExceptionGroup: {ExceptionGroup}");
            returnvalue.Append($", ExceptionCode: {ExceptionCode}");
            returnvalue.Append($", ExceptionArg1: {ExceptionArg1}");
            returnvalue.Append($", ExceptionArg2: {ExceptionArg2}");
            returnvalue.Append($", ExceptionArg3: {ExceptionArg3}");
            returnvalue.Append($", ExceptionArg4: {ExceptionArg4}");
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
