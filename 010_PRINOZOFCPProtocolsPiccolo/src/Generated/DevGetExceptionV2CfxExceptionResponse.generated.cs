/*
 * Reads and writes a thirteen-byte response record: a metadata byte giving the body length, a
 * big-endian 16-bit exception group, a 16-bit exception code, a 24-bit Pc, one padding byte, a
 * 24-bit Lr and one trailing zero byte. The exception code is carried as data rather than fixed,
 * so FromBytes checks only the group. The constructor takes the tuple from FromBytes, stores it,
 * then range-checks Pc and Lr. ToBytes writes the same layout.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2CfxExceptionResponse : IDevGetExceptionV2CfxExceptionResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2CfxExceptionResponse(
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
            // Every field, Length included, comes from the tuple that FromBytes returned, so the
            // first byte is not read a second time.
            ExceptionCode = parsedData.ExceptionCode;
            Pc = parsedData.Pc;
            Lr = parsedData.Lr;

            // Validate the fields
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Pc, "Pc", (uint)(0x0), (uint)(0xFFFFFF));
            // Both upper limits are 0xFFFFFF, the largest value three bytes hold, matching the
            // 24-bit fields that FromBytes reads.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Lr, "Lr", (uint)(0x0), (uint)(0xFFFFFF));
        }

        public byte Length { get; }

        public EzairoCfxExceptionCodes ExceptionCode { get; }

        public uint Pc { get; }

        public uint Lr { get; }
        #endregion

        #region Static Interface
        /// <summary>
        /// Writes the caller's exception code after the fixed group, then Pc and Lr in three bytes
        /// each.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            EzairoCfxExceptionCodes exceptionCode,
            uint pc,
            uint lr
        )
        {
            var bytes = new List<byte>();

            // Format metadata byte
            const byte lengthForThisStruct = 12;
            const byte lengthForNextStruct = 0;
            // Zero in the high nibble and 12 in the low nibble give 0x0C.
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

            // Add pc
            bytes.AddRange(pc.ToBigEndianBytes(3));

            // Padding
            bytes.Add(0);

            // Add lr
            bytes.AddRange(lr.ToBigEndianBytes(3));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 13)
            {
                // The fields sum to twelve bytes, 1 + 2 + 2 + 3 + 1 + 3, so one zero byte is
                // appended to reach the thirteen that FromBytes requires.
                bytes.AddRange(new byte[13 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the length byte, exception code, Pc and Lr as a tuple and sets remainingBytes
        /// past the record. Input under 13 bytes or a length byte under 12 throws
        /// ArgumentOutOfRangeException. A wrong group throws PiccoloProtocolCommandException. Any
        /// exception code value is accepted and cast to the enum.
        /// </summary>
        public static (byte Length, EzairoCfxExceptionCodes ExceptionCode, uint Pc, uint Lr) FromBytes(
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
            // A length byte of 12 needs 13 bytes. A larger one such as 14 needs 15, and those
            // extra bytes are later skipped.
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
            var exceptionCode = (bytes.Count < 5)
                             ? 0
                             : bytes.GetUInt16(3, isBigEndian: true);
            // Pc occupies offsets 5 to 7, offset 8 is padding, and Lr follows at 9 to 11.
            var pc = (bytes.Count < 8)
                  ? 0
                  : bytes.GetUInt24(5, isBigEndian: true);
            var lr = (bytes.Count < 12)
                  ? 0
                  : bytes.GetUInt24(9, isBigEndian: true);
            // The record spans max(13, length + 1) bytes and the tail starts after it. With
            // nothing left, the shared empty segment is returned.
            remainingBytes
                = bytes.Count <= Math.Max(13, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(13, length + 1));
            return (
                Length: (byte)length,
                ExceptionCode: (EzairoCfxExceptionCodes)exceptionCode,
                Pc: (uint)pc,
                Lr: (uint)lr
            );
        }
        #endregion

        #region Utility

        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2CfxExceptionResponse(");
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
            if (true) // Pc is a synthesized field
            {
                str.Append($"{delim}Pc: {Pc}");
                delim = ", ";
            }
            if (true) // Lr is a synthesized field
            {
                str.Append($"{delim}Lr: {Lr}");
                delim = ", ";
            }
            str.Append($"{delim}ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            delim = ", ";
            str.Append(")");

            return str.ToString();
        }


        /// <summary>
        /// The returned view refers to the caller's array, so later changes to that array show
        /// through.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        #endregion

        #region Constants and Pre-built Structures

        /// <summary>
        /// Only the group is fixed here, and FromBytes rejects input whose bytes 1 to 2 differ from
        /// it.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;
        #endregion
    }
    #region Factory Extension
    #endregion
}
