/*
 * Reads and writes the 9-byte reply that reports a bootloader double exception. Its layout is a
 * length byte, the group and code words, two bytes written as zero and skipped when read, and the
 * previous exception code at offset 7. The constructor runs FromBytes to validate the bytes and
 * extract the previous code, then keeps the consumed slice for ToString and GetBytes; ToBytes
 * builds the same layout in the other direction.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;


    internal class DevGetExceptionV1BootloaderDoubleExceptionResponse : IDevGetExceptionV1BootloaderDoubleExceptionResponse
    {
        readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Throws whatever FromBytes throws. remainingBytes receives the data after this reply, and
        /// the kept slice is worked out from the two offsets.
        /// </summary>
        public DevGetExceptionV1BootloaderDoubleExceptionResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var previousExceptionCode = FromBytes(rawBytes, out remainingBytes);
            _rawBytes =  remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Read straight from the first input byte; FromBytes has already confirmed it is at
            // least 8 and within the input.
            this.Length = rawBytes.Array[rawBytes.Offset];
            this.PreviousExceptionCode = (GeneralExceptionCodes)previousExceptionCode;
        }

        public byte Length { get; }

        /// <summary>
        /// Fixed header values that FromBytes requires; any other group or code raises
        /// PiccoloProtocolCommandException.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.General;

        public static GeneralExceptionCodes ExceptionCode { get; } = GeneralExceptionCodes.BootloaderDoubleException;

        public GeneralExceptionCodes PreviousExceptionCode { get; }

        /// <summary>
        /// Writes the length byte 8, then the group and code as two big-endian bytes each, two zero
        /// bytes, and the previous code as two big-endian bytes, for 9 bytes in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(GeneralExceptionCodes previousExceptionCode)
        {
            var result = new List<byte>();
            byte length = 8;
            result.Add(length);
            result.AddRange(((int)ExceptionGroups.General).ToBigEndianBytes(2));
            result.AddRange(((int)GeneralExceptionCodes.BootloaderDoubleException).ToBigEndianBytes(2));
            result.AddRange(new byte[2]);
            result.AddRange(((int)previousExceptionCode).ToBigEndianBytes(2));
            if (result.Count < 9)
                result.AddRange(new byte[9 - result.Count]);
            return result;
        }

        public static GeneralExceptionCodes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 9)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV1");

            var length = bytes.Array[bytes.Offset];
            // The length byte counts the bytes after it, so a length of 8 needs 9 bytes. A larger
            // length, e.g. 12, needs 13 bytes and makes the reply that long.
            if (length < 8 || bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV1");

            var exceptionGroup = bytes.GetUInt16(1);
            if (exceptionGroup != (ushort)ExceptionGroup)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            var exceptionCode = bytes.GetUInt16(3);
            if (exceptionCode !=(ushort)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            int previousExceptionCode;
            if (bytes.Count >= 9)
                previousExceptionCode = bytes.GetUInt16(7);
            else
                previousExceptionCode = 0;

            // Skips the larger of the fixed 9 bytes and length + 1. With 12 bytes and length 8,
            // the last 3 remain; with exactly 9 bytes, the shared empty array is returned instead.
            remainingBytes = bytes.Count > Math.Max(9, length + 1)
                ? bytes.Skip(Math.Max(9, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (GeneralExceptionCodes)previousExceptionCode;
        }


        public override string ToString()
        {
            var result = new StringBuilder("DevGetExceptionV1BootloaderDoubleExceptionResponse(");
            result.Append($"Length: {Length}");
            result.Append($", ExceptionGroup: {ExceptionGroup}");
            result.Append($", ExceptionCode: {ExceptionCode}");
            result.Append($", PreviousExceptionCode: {PreviousExceptionCode}");
            result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Returns the consumed slice itself, so it follows later changes to the caller's array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
