/*
 * Reads and writes a thirteen-byte response record: a metadata byte giving the body length, a
 * big-endian 16-bit exception group and exception code both fixed by this class, then a 32-bit Pc
 * and a 32-bit Lr. The constructor takes the tuple from FromBytes after that method checks the
 * size, group and code. The constructor stores the values, range-checks Pc and Lr, and keeps a
 * view of the consumed bytes for GetBytes and ToString. ToBytes writes the same layout from the
 * two register values.
 */
#pragma warning disable CS8019 // Unnecessary using directive.

using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetExceptionV2Cm3HardwareWatchdogResponse : IDevGetExceptionV2Cm3HardwareWatchdogResponse
    {
        #region Instance Interface

        private readonly ArraySegment<byte> _rawBytes;

        public DevGetExceptionV2Cm3HardwareWatchdogResponse(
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
            // All three values come from the tuple that FromBytes returned, so the first byte is
            // not read a second time.
            Pc = parsedData.Pc;
            Lr = parsedData.Lr;

            // Validate the fields
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Pc, "Pc", (uint)(0x00000000), (uint)(0xFFFFFFFF));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Lr, "Lr", (uint)(0x00000000), (uint)(0xFFFFFFFF));
        }

        public byte Length { get; }

        public uint Pc { get; }

        public uint Lr { get; }
        #endregion

        #region Static Interface
        /// <summary>
        /// Writes Pc and Lr as four big-endian bytes each after the fixed group and code.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            uint pc,
            uint lr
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

            // Add pc
            bytes.AddRange(pc.ToBigEndianBytes(4));

            // Add lr
            bytes.AddRange(lr.ToBigEndianBytes(4));

            // Resize the list to contain the minimum number of elements
            if (bytes.Count < 13)
            {
                // The fields already total thirteen bytes, 1 + 2 + 2 + 4 + 4, so nothing is
                // appended.
                bytes.AddRange(new byte[13 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Returns the length byte, Pc and Lr and sets remainingBytes past the record. Input under
        /// 13 bytes or a length byte under 12 throws ArgumentOutOfRangeException. A group or code
        /// other than this class's constants throws PiccoloProtocolCommandException.
        /// </summary>
        public static (byte Length, uint Pc, uint Lr) FromBytes(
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
            // and a length byte of 14 needs 15.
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
            // The code is checked only after the group matches, so a wrong group is the error
            // reported even when both differ.
            if (bytes.GetUInt16(3, isBigEndian: true) != (int)ExceptionCode)
            {
                throw new PiccoloProtocolCommandException
                (
                    message: "Unexpected exceptionCode value"
                );
            }
            // Pc is at offsets 5 to 8 and Lr directly after at 9 to 12, with no padding between
            // them.
            var pc = (bytes.Count < 9)
                  ? 0
                  : bytes.GetUInt32(5, isBigEndian: true);
            var lr = (bytes.Count < 13)
                  ? 0
                  : bytes.GetUInt32(9, isBigEndian: true);
            // The record spans max(13, length + 1) bytes, so extra body bytes announced by a
            // larger length byte are skipped. With nothing past it, the shared empty segment is
            // returned.
            remainingBytes
                = bytes.Count <= Math.Max(13, length + 1)
                  ? PiccoloProtocolExtensions.EmptyByteArray
                  : bytes.Skip(Math.Max(13, length + 1));
            return (
                Length: (byte)length,
                Pc: (uint)pc,
                Lr: (uint)lr
            );
        }
        #endregion

        #region Utility

        /// <summary>
        /// Summarises Length, the fixed group and code, Pc, Lr, and the count and hex form of the
        /// consumed bytes.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder("DevGetExceptionV2Cm3HardwareWatchdogResponse(");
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
        public static EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.HardwareWatchdog;
        #endregion
    }
    #region Factory Extension
    #endregion
}
