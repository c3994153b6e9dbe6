/*
 * Decodes the AID's three-byte reply to the start-records request (length, return code, request
 * id) and encodes the same layout. The constructor runs FromBytes, which checks the declared
 * length and splits off any trailing bytes. It then keeps only this reply's own bytes for GetBytes
 * and ToString, and range-checks the request id. ToBytes writes a fixed length of 2 followed by
 * the two value bytes, so its output decodes back through FromBytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    internal class InternalMmStartRecordsRequestV2Response : IInternalMmStartRecordsRequestV2Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes runs before any field is set, so data that is too short throws
        /// ArgumentOutOfRangeException and no instance is created.
        /// </summary>
        public InternalMmStartRecordsRequestV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, MmErrorCodes returnCode, byte requestId) args = FromBytes(rawBytes, out remainingBytes);

            // when there are remaining bytes, we only want to keep the raw bytes of the command
            _rawBytes         = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            ReturnCode = args.returnCode;
            RequestId  = args.requestId;


            // FromBytes masks the request id with 0x1F, so a decoded value is at most 31 and this
            // check passes for any input that reached it.
            RequestId.ThrowIfOutOfBounds("RequestId", (byte)0, (byte)31);
        }


        public byte Length { get; }

        public MmErrorCodes ReturnCode { get; }

        public byte RequestId { get; }


        /// <summary>
        /// The output is [length 2, returnCode, requestId]; for example, return code 0 and request
        /// id 5 give 02 00 05.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(MmErrorCodes returnCode, byte requestId)
        {
            var bytes = new List<byte>();

            // length (computed)
            byte lengthTmp = 2;
            bytes.Add(lengthTmp);

            // returnCode
            bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));

            // requestId
            bytes.Add(requestId);
            // Pads to the three-byte minimum that FromBytes demands.
            if (bytes.Count < 3)
            {
                bytes.AddRange(new byte[3 - bytes.Count]);
            }


            return bytes;
        }

        public static (byte Length, MmErrorCodes ReturnCode, byte RequestId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmStartRecordsRequestV2");
            }

            var lengthTmp = (byte)(((bytes.Array[bytes.Offset + 0] >> 0) & 0xFF));
            // The length counts the bytes after the length byte itself, so it must be at least 2
            // (return code and request id) and the data must hold length + 1 bytes; for example,
            // length 2 needs 3 bytes and length 5 needs 6.
            if (lengthTmp < 2 + 0 || bytes.Count < lengthTmp + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for MmStartRecordsRequestV2");
            }

            var returnCodeTmp = (MmErrorCodes)(bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] >> 0) & 0xFF : 0);

            // Only the low five bits of the third byte form the request id; the top three bits are
            // dropped.
            var requestIdTmp = bytes.Count < 3 ? (byte)0x0 : (byte)((bytes.Array[bytes.Offset + 2] >> 0) & 0x1F);

            // Trailing data starts after max(3, length + 1) bytes: 7 bytes with length 2 leave the
            // last 4 as remaining, and with length 4 they leave the last 2.
            remainingBytes = bytes.Count > Math.Max(3, lengthTmp + 1) ? bytes.Skip(Math.Max(3, lengthTmp + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthTmp, returnCodeTmp, requestIdTmp);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("MmStartRecordsRequestV2Response(");
            sb.Append($"{"Length"}: {Length}");
            sb.Append($", {"ReturnCode"}: {ReturnCode}");
            sb.Append($", {"RequestId"}: {RequestId}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");            
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
