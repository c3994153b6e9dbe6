/*
 * Reads and writes a five-byte response record: a metadata byte giving the body length, a
 * big-endian 16-bit exception group fixed by this class, and a 16-bit exception code carried as
 * data. The constructor runs FromBytes, which checks the size and group and returns the code plus
 * the unread tail. The constructor then keeps a view of the consumed bytes and reads Length from
 * the first byte. ToBytes writes the same layout from a chosen code.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2Cm3ExceptionResponse : IDevGetExceptionV2Cm3ExceptionResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2Cm3ExceptionResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            var parsedData = FromBytes(
                bytes: rawBytes,
                remainingBytes: out remainingBytes
            );

            // The view ends where the tail begins and covers max(5, length + 1) bytes. With no
            // tail it is the whole input.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>
                (
                    array: rawBytes.Array!,
                    offset: rawBytes.Offset,
                    count: remainingBytes.Offset - rawBytes.Offset
                )
                : rawBytes;

            // Length is read again from the first input byte, because FromBytes returns only the
            // exception code.
            Length = rawBytes.Array![rawBytes.Offset];

            // Store the fields
            ExceptionCode = parsedData;
        }

        public byte Length { get; }

        public EzairoCm3ExceptionCodes ExceptionCode { get; }
        #endregion

        #region Static Interface
        /// <summary>
        /// Writes the caller's exception code after the fixed group.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            EzairoCm3ExceptionCodes exceptionCode
        )
        {
            var bytes = new List<byte>();

            // Format metadata byte
            const byte lengthForThisStruct = 4;
            const byte lengthForNextStruct = 0;
            // 0 in the high nibble and 4 in the low nibble give 0x04.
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
            bytes.AddRange(((int)exceptionCode).ToBigEndianBytes(2));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 5)
            {
                // The fields already make five bytes, 1 + 2 + 2, so nothing is appended.
                bytes.AddRange(new byte[5 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the exception code and sets remainingBytes past the record. Input under five
        /// bytes or a length byte under 4 throws ArgumentOutOfRangeException. A group other than
        /// this class's throws PiccoloProtocolCommandException.
        /// </summary>
        public static EzairoCm3ExceptionCodes FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            if (bytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException
                (
                    paramName: nameof(bytes),
                    message: "Data contains less than the minimum number of bytes for DevGetExceptionV2"
                );
            }
            var length = bytes.Array![bytes.Offset];
            // The first byte counts the bytes after itself, so a length byte of 7 needs 8 bytes
            // present.
            if ((length < 4) || (bytes.Count < (length + 1)))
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
            // The code at offsets 3 to 4 is not compared against anything, and any value is cast
            // to the enum.
            var exceptionCode = (bytes.Count < 5)
                             ? 0
                             : bytes.GetUInt16(3, isBigEndian: true);
            // The record spans max(5, length + 1) bytes, so length 7 consumes 8. With nothing past
            // it, the shared empty segment is returned.
            remainingBytes
                = bytes.Count <= Math.Max(5, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(5, length + 1));
            return (EzairoCm3ExceptionCodes)exceptionCode;
        }
        #endregion

        #region Utility

        /// <summary>
        /// Summarises Length, the fixed group, the parsed code, and the count and hex form of the
        /// consumed bytes.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2Cm3ExceptionResponse(");
            var delim = "";
            if (true) // Length is a synthesized field
            {
                str.Append($"{delim}Length: {Length}");
                delim = ", ";
            }
            str.Append($"{delim}ExceptionGroup: {ExceptionGroup}");
            delim = ", ";
            if (true) // ExceptionCode is a synthesized field
            {
                str.Append($"{delim}ExceptionCode: {ExceptionCode}");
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
        /// ToBytes writes this group, and FromBytes requires it at offsets 1 to 2.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
        #endregion
    }
    #region Factory Extension
    #endregion
}
