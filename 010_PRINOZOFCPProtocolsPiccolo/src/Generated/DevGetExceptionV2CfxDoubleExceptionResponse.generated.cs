/*
 * Reads and writes a nine-byte response record: a metadata byte giving the body length, then a
 * big-endian 16-bit exception group, a 16-bit exception code, two padding bytes and a 16-bit
 * previous exception code. The constructor passes its segment to the static FromBytes, which
 * checks the size, group and code, returns the previous code and hands back the unread tail. The
 * instance keeps a view of only the consumed bytes for GetBytes and ToString. ToBytes builds the
 * same layout from a previous code.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2CfxDoubleExceptionResponse : IDevGetExceptionV2CfxDoubleExceptionResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2CfxDoubleExceptionResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            var parsedData = FromBytes(
                bytes: rawBytes,
                remainingBytes: out remainingBytes
            );

            // When a tail remains, the view ends where the tail begins. For example, a length byte
            // of 8 with 12 input bytes leaves a 3-byte tail and a 9-byte view. With no tail the
            // whole input is kept.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>
                (
                    array: rawBytes.Array!,
                    offset: rawBytes.Offset,
                    count: remainingBytes.Offset - rawBytes.Offset
                )
                : rawBytes;

            // Store the fields
            Length = rawBytes.Array![rawBytes.Offset];
            // Length is read again from the first input byte, unmasked, and parsedData holds only
            // the previous exception code.
            PreviousExceptionCode = parsedData;
        }

        public byte Length { get; }

        public EzairoCfxExceptionCodes PreviousExceptionCode { get; }
        #endregion

        #region Static Interface
        public static IReadOnlyList<byte> ToBytes(
            EzairoCfxExceptionCodes previousExceptionCode
        )
        {
            var bytes = new List<byte>();

            // Format metadata byte
            const byte lengthForThisStruct = 8;
            const byte lengthForNextStruct = 0;
            // This struct's length fills the low nibble and the next struct's length fills the
            // high nibble, so 0 and 8 give 0x08.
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

            // Padding
            bytes.AddRange(new byte[2]);

            // Add previousExceptionCode
            bytes.AddRange(((int)previousExceptionCode).ToBigEndianBytes(2));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 9)
            {
                // The fields already total nine bytes, 1 + 2 + 2 + 2 + 2, so nothing is added
                // here.
                bytes.AddRange(new byte[9 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the previous exception code and sets remainingBytes to what lies past the
        /// record. Short input or a length byte under 8 throws ArgumentOutOfRangeException. A group
        /// or code that differs from this class's constants throws PiccoloProtocolCommandException.
        /// </summary>
        public static EzairoCfxExceptionCodes FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            if (bytes.Count < 9)
            {
                throw new ArgumentOutOfRangeException
                (
                    paramName: nameof(bytes),
                    message: "Data contains less than the minimum number of bytes for DevGetExceptionV2"
                );
            }
            var length = bytes.Array![bytes.Offset];
            // The first byte counts the bytes after itself, so a length byte of 10 needs 11 bytes
            // and fails with only 10.
            if ((length < 8) || (bytes.Count < (length + 1)))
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
            // The previous code sits at offsets 7 to 8, after the padding at 5 to 6.
            var previousExceptionCode = (bytes.Count < 9)
                                     ? 0
                                     : bytes.GetUInt16(7, isBigEndian: true);
            // The record spans at least nine bytes, or length + 1 if that is larger, so length 10
            // consumes 11. With nothing beyond it, the shared empty segment is returned.
            remainingBytes
                = bytes.Count <= Math.Max(9, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(9, length + 1));
            return (EzairoCfxExceptionCodes)previousExceptionCode;
        }
        #endregion

        #region Utility

        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2CfxDoubleExceptionResponse(");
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
            if (true) // PreviousExceptionCode is a synthesized field
            {
                str.Append($"{delim}PreviousExceptionCode: {PreviousExceptionCode}");
                delim = ", ";
            }
            str.Append($"{delim}ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            delim = ", ";
            str.Append(")");

            return str.ToString();
        }


        /// <summary>
        /// The view refers to the caller's array, so later changes to that array show through.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        #endregion

        #region Constants and Pre-built Structures

        /// <summary>
        /// ToBytes writes these fixed values, and FromBytes rejects input whose bytes 1 to 4 do not
        /// match them.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;
        public static EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.Double;
        #endregion
    }
    #region Factory Extension
    #endregion
}
