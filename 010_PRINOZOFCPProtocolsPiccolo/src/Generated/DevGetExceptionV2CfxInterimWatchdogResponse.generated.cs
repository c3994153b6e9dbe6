/*
 * Reads and writes a five-byte response record that carries no data of its own: a metadata byte
 * giving the body length, then a big-endian 16-bit exception group and a 16-bit exception code,
 * both fixed by this class. FromBytes only validates the record and reports the unread tail. The
 * constructor calls FromBytes for those checks, keeps a view of the consumed bytes and reads
 * Length from the first byte. ToBytes emits the fixed record.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2CfxInterimWatchdogResponse : IDevGetExceptionV2CfxInterimWatchdogResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2CfxInterimWatchdogResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            // The call is made for its checks and the tail alone. It throws on bad input before
            // any field is set.
            FromBytes(
                bytes: rawBytes,
                remainingBytes: out remainingBytes
            );

            // The view ends where the tail starts and covers max(5, length + 1) bytes. A length
            // byte of 4 with 8 input bytes gives a 5-byte view and a 3-byte tail.
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>
                (
                    array: rawBytes.Array!,
                    offset: rawBytes.Offset,
                    count: remainingBytes.Offset - rawBytes.Offset
                )
                : rawBytes;

            Length = rawBytes.Array![rawBytes.Offset];
        }

        public byte Length { get; }
        #endregion

        #region Static Interface
        public static IReadOnlyList<byte> ToBytes()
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
            bytes.AddRange(((int)ExceptionCode).ToBigEndianBytes(2));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 5)
            {
                // The record is already five bytes, 1 + 2 + 2, so nothing is added.
                bytes.AddRange(new byte[5 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for input under five bytes or a length byte under 4.
        /// Throws PiccoloProtocolCommandException when bytes 1 to 2 or 3 to 4 differ from the fixed
        /// group or code. Otherwise it sets remainingBytes to whatever follows the record.
        /// </summary>
        public static void FromBytes(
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
            // The first byte counts the bytes after itself, so a length byte of 6 needs 7 bytes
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
            if (bytes.GetUInt16(3, isBigEndian: true) != (int)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException
                (
                    message: "Unexpected exceptionCode value"
                );
            }
            // A length byte above 4 lengthens the record, so length 6 skips 7 bytes before the
            // tail begins.
            remainingBytes
                = bytes.Count <= Math.Max(5, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(5, length + 1));

        }
        #endregion

        #region Utility

        /// <summary>
        /// Summarises Length, the fixed group and code, and the count and hex form of the consumed
        /// bytes.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2CfxInterimWatchdogResponse(");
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
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;
        public static EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.InterimWatchdog;
        #endregion
    }
    #region Factory Extension
    #endregion
}
