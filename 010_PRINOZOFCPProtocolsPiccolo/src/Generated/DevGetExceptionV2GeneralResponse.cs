/*
 * Handles the DevGetExceptionV2 record whose group word is 0 and which carries only a 16-bit
 * general exception code. The constructor decodes through FromBytes, which rejects any other
 * group, keeps the consumed slice for GetBytes and ToString, and passes trailing bytes out through
 * remainingBytes. Because the group is fixed, it is a static property that ToBytes writes rather
 * than a decoded field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2GeneralResponse  : IDevGetExceptionV2GeneralResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2GeneralResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            GeneralExceptionCodes exceptionCode = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Read straight from the first input byte; FromBytes has already checked that it is at
            // least 4 and fits in the input.
            Length = rawBytes.Array[rawBytes.Offset];
            ExceptionCode = exceptionCode;
            
        }

        public byte Length { get; }

        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.General;

        public GeneralExceptionCodes ExceptionCode { get; }

        public static IReadOnlyList<byte> ToBytes(GeneralExceptionCodes exceptionCode)
        {
            var arrayList = new List<byte>();
            // The content is the group plus the code, 2 + 2 = 4 bytes, so the record is 5 bytes.
            const byte fixedContentLength = 4;
            arrayList.Add(fixedContentLength);
            arrayList.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));
            arrayList.AddRange(((int)exceptionCode).ToBigEndianBytes(2));
            if (arrayList.Count < 5)
            {
                arrayList.AddRange(new byte[5-arrayList.Count]);
            }

            return arrayList;
        }

        public static GeneralExceptionCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for DevGetExceptionV2");
            }
            
            var contentLength = bytes.Array[bytes.Offset];
            // For example, length 4 with 5 bytes passes, while length 6 with 5 bytes throws
            // because the record would run past the end of the input.
            if (contentLength < 4 || bytes.Count < contentLength + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetExceptionV2");
            }
            
            // The group word at offset 1 must be 0; any other value throws, so this type only ever
            // holds general-group records.
            if (bytes.GetUInt16(1, true) != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }
    
            ushort exceptionCode = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3, true);
            // Trailing data starts at the larger of 5 and length + 1; for example, 9 bytes with
            // length 4 leave 4 bytes starting at offset 5.
            if (bytes.Count > Math.Max(5, contentLength + 1))
            {
                remainingBytes = bytes.Skip(Math.Max(5,contentLength + 1));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            // The code is cast without checking that it names a defined GeneralExceptionCodes
            // member.
            return (GeneralExceptionCodes)exceptionCode;
        }
        
        public override string ToString()
        {
            var returnvalue = new StringBuilder("DevGetExceptionV2GeneralResponse(");
            returnvalue.Append($"Length: {Length}");
            returnvalue.Append($", ExceptionGroup: {ExceptionGroup}");
            returnvalue.Append($", ExceptionCode: {ExceptionCode}");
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
