/*
 * Reads and writes a thirteen-byte response record: a metadata byte giving the body length, a
 * big-endian 16-bit exception group and exception code both fixed by this class, a 32-bit address,
 * one padding byte, a one-byte space id and a 16-bit retry count. The constructor takes the tuple
 * from FromBytes, stores it, and range-checks Address and Retries. It keeps a view of the consumed
 * bytes for GetBytes and ToString. ToBytes writes the same layout from the three values.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2Cm3NvmWriteErrorResponse : IDevGetExceptionV2Cm3NvmWriteErrorResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2Cm3NvmWriteErrorResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            var parsedData = FromBytes(
                bytes: rawBytes,
                remainingBytes: out remainingBytes
            );

            // The view stops where the unread tail starts and covers max(13, length + 1) bytes.
            // With no tail it is the whole input.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>
                (
                    array: rawBytes.Array!,
                    offset: rawBytes.Offset,
                    count: remainingBytes.Offset - rawBytes.Offset
                )
                : rawBytes;

            // Store the fields
            Length = parsedData.Length;
            // Each value, Length included, is taken from the tuple that FromBytes returned.
            Address = parsedData.Address;
            SpaceId = parsedData.SpaceId;
            Retries = parsedData.Retries;

            // Validate the fields
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Address, "Address", (uint)(0), (uint)(4294967295));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Retries, "Retries", (ushort)(0), (ushort)(65535));
        }

        public byte Length { get; }

        public uint Address { get; }

        public MemoryTargetIdsV1 SpaceId { get; }

        public ushort Retries { get; }
        #endregion

        #region Static Interface
        /// <summary>
        /// Writes the address in four big-endian bytes, a zero padding byte, the space id as a
        /// single byte and the retries in two bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            uint address,
            MemoryTargetIdsV1 spaceId,
            ushort retries
        )
        {
            var bytes = new List<byte>();

            // Format metadata byte
            const byte lengthForThisStruct = 12;
            const byte lengthForNextStruct = 0;
            // 0 in the high nibble and 12 in the low nibble give 0x0C.
            byte metaDataByte
                = (byte)
                (
                    (lengthForNextStruct << 4)
                    | lengthForThisStruct
                );
            bytes.Add(metaDataByte);

            // Add exceptionGroup
            bytes.AddRange(((int)ExceptionGroup).ToBigEndianBytes(2));

            // Add exceptionCode
            bytes.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));

            // Add address
            bytes.AddRange(address.ToBigEndianBytes(4));

            // Padding
            bytes.Add(0);

            // Add spaceId
            bytes.AddRange(((int)spaceId).ToBigEndianBytes(1));

            // Add retries
            bytes.AddRange(((ushort)retries).ToBigEndianBytes(2));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 13)
            {
                // The fields already total thirteen bytes, 1 + 2 + 2 + 4 + 1 + 1 + 2, so nothing
                // is appended.
                bytes.AddRange(new byte[13 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the length byte, address, space id and retries, and sets remainingBytes past the
        /// record. Input under 13 bytes or a length byte under 12 throws
        /// ArgumentOutOfRangeException. A group or code other than this class's constants throws
        /// PiccoloProtocolCommandException. The group is checked first.
        /// </summary>
        public static (byte Length, uint Address, MemoryTargetIdsV1 SpaceId, ushort Retries) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            if (bytes.Count < 13)
            {
                throw new ArgumentOutOfRangeException
                (
                    paramName: nameof(bytes),
                    message: "Data contains less than the minimum number of bytes for DevGetExceptionV2"
                );
            }
            var length = bytes.Array![bytes.Offset];
            // The first byte counts the bytes after itself, so a length byte of 12 needs 13 bytes
            // and a length byte of 13 needs 14.
            if ((length < 12) || (bytes.Count < (length + 1)))
            {
                throw new ArgumentOutOfRangeException
                (
                    paramName: nameof(bytes),
                    message:  "The aid returned insufficient data for DevGetExceptionV2"
                );
            }
            if (bytes.GetUInt16(1, isBigEndian: true) != (int)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException
                (
                    message: "Unexpected exceptionGroup value"
                );
            }
            if (bytes.GetUInt16(3, isBigEndian: true) != (int)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException
                (
                    message: "Unexpected exceptionCode value"
                );
            }
            // The address is at offsets 5 to 8, and offset 9 is the padding byte that ToBytes
            // writes as zero.
            var address = (bytes.Count < 9)
                       ? 0
                       : bytes.GetUInt32(5, isBigEndian: true);
            // The space id is the single byte at offset 10, read straight from the underlying
            // array at the segment offset plus 10.
            var spaceId = (bytes.Count < 11)
                       ? 0
                       : bytes.Array[bytes.Offset + 10];
            // Retries fills the last two bytes, offsets 11 to 12.
            var retries = (bytes.Count < 13)
                       ? 0
                       : bytes.GetUInt16(11, isBigEndian: true);
            // The record spans max(13, length + 1) bytes, so a length byte of 14 consumes 15. With
            // nothing past the record, the shared empty segment is returned.
            remainingBytes
                = bytes.Count <= Math.Max(13, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(13, length + 1));
            // The space id byte is cast to MemoryTargetIdsV1 without checking that it names a
            // defined member.
            return (
                Length: (byte)length,
                Address: (uint)address,
                SpaceId: (MemoryTargetIdsV1)spaceId,
                Retries: (ushort)retries
            );
        }
        #endregion

        #region Utility

        /// <summary>
        /// Summarises Length, the fixed group and code, Address, SpaceId, Retries, and the count
        /// and hex form of the consumed bytes.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2Cm3NvmWriteErrorResponse(");
            var delim = "";
            if (true) // Length is a synthesized field
            {
                str.Append($"{delim}Length: {Length}");
                delim = ", ";
            }
            str.Append($"{delim}ExceptionGroup: {ExceptionGroup}");
            delim = ", ";
            str.Append($"{delim}ExceptionCode: {ExceptionCode}");
            delim = ", ";
            if (true) // Address is a synthesized field
            {
                str.Append($"{delim}Address: {Address}");
                delim = ", ";
            }
            if (true) // SpaceId is a synthesized field
            {
                str.Append($"{delim}SpaceId: {SpaceId}");
                delim = ", ";
            }
            if (true) // Retries is a synthesized field
            {
                str.Append($"{delim}Retries: {Retries}");
                delim = ", ";
            }
            str.Append($"{delim}ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            delim = ", ";
            str.Append(")");

            return str.ToString();
        }


        /// <summary>
        /// The view refers to the caller's array, so changes to that array show through.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        #endregion

        #region Constants and Pre-built Structures

        /// <summary>
        /// ToBytes writes these values, and FromBytes requires them at offsets 1 to 4.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.NvmWriteError;
        #endregion
    }
    #region Factory Extension
    #endregion
}
