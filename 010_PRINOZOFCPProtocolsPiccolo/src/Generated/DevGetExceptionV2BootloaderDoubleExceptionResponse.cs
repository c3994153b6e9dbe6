#region File Documenting Header

/*
****************************************************************************/
/** @file       DevGetExceptionV2BootloaderDoubleExceptionResponse.cs
 *  @ingroup    Protocol
 *  @brief      Class representing a DevGetExceptionV2BootloaderDoubleExceptionResponse Response.
 *  @date       2025-12-16
 *****************************************************************************/

#endregion

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

using UInt8 = System.Byte;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Response <c>DevGetExceptionV2_BootloaderDoubleException</c> of interface <see cref="IDevGetExceptionV2BootloaderDoubleExceptionResponse"/>.
    ///
    /// <para>
    /// Returns any exceptions that might have occurred during commandCore execution. Some exceptions may be caused by external issues like a low supply voltage or by an F4 malfunction.  Depending on the cause, the restart attempt might not be doomed to fail. Please reconnect to the F4 and try again.  The exceptionCore management clears all exceptions with this command. Therefore, this command supports also a restart of the application after a fatal exception.  Note: This commandCore shall replace <see href="#c-fw-behavior-get-exception-v1">GetException V1</see> commandCore for new projects.
    /// </para>
    /// </summary>
    internal class DevGetExceptionV2BootloaderDoubleExceptionResponse : IDevGetExceptionV2BootloaderDoubleExceptionResponse
    {
        #region Response Attributes

        /// <summary>
        /// Fixed discriminators for this layout; FromBytes rejects any other group or code, and
        /// ToBytes always writes these values.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.General;

        public static GeneralExceptionCodes ExceptionCode { get; } = GeneralExceptionCodes.BootloaderDoubleException;

        private readonly ArraySegment<UInt8> _rawBytes;
        #endregion

        public DevGetExceptionV2BootloaderDoubleExceptionResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {

            var previousExceptionCode = FromBytes(
                rawBytes,
                out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;
            
            Length = rawBytes.Array![rawBytes.Offset];
            PreviousExceptionCode = previousExceptionCode;
        }

        #region Response Properties

        public UInt8 Length { get; }

        public GeneralExceptionCodes PreviousExceptionCode { get; }
        #endregion

        #region Common Public Static Functions

        /// <summary>
        /// Builds a 9-byte frame: a length byte of 8, which counts the bytes that follow it, then
        /// group 0 and code 2 as big-endian 16-bit words, two reserved zero bytes, and the previous
        /// code.
        /// </summary>
        public static IReadOnlyList<UInt8> ToBytes(
            GeneralExceptionCodes previousExceptionCode)
        {
            var dataBytes = new List<byte>();

            // Calculate and add a length
            byte length = (byte)0x08;
            dataBytes.Add(length);

            // exceptionGroup = 0x00 - 0x00
            {
                dataBytes.AddRange((0).ToBigEndianBytes(2));
            }

            // exceptionCode = 0x02 - 0x02
            {
                dataBytes.AddRange((2).ToBigEndianBytes(2));
            }

            // reserved_02 = 0x04 - 0x05
            {
                dataBytes.AddRange(new byte[2]);
            }

            // previousExceptionCode = 0x06 - 0x07
            {
                dataBytes.AddRange((((int)previousExceptionCode)).ToBigEndianBytes(2));
            }

            // Make sure that the length is at least the minimum number of bytes required by the protocol.
            // If there is missing padding, add it (zeros).
            if (dataBytes.Count < 0x09)
            {
                dataBytes.AddRange(new byte[0x09 - dataBytes.Count]);               
            }

            return dataBytes;
        }

        /// <summary>
        /// Checks the minimum size, the length byte and both discriminators before reading the
        /// fields, and throws on any mismatch. The mismatch cases throw
        /// PiccoloProtocolCommandException, so the base FromBytes must match group and code before
        /// calling this.
        /// </summary>
        public static GeneralExceptionCodes FromBytes(
            ArraySegment<UInt8> bytes,
            out ArraySegment<UInt8> remainingBytes)
        {
            if (bytes.Count < 0x09)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetExceptionV2");
            }

            // Length byte and protocol identifier are to be taken generically before applying bytes skipping
            var length = bytes.Array![bytes.Offset];

            // The length byte excludes itself, so a frame holds length + 1 bytes. Example: a
            // length of 8 needs at least 9 bytes.
            if (length < 0x08 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV2");
            }

            // exceptionGroup = 0x00 - 0x00
            if (bytes.GetUInt16(0x01) != 0x00)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            // exceptionCode = 0x02 - 0x02
            if (bytes.GetUInt16(0x03) != 0x02)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            // Offset 7 holds the previous code because the reserved word at offsets 5 and 6 is
            // skipped, and the length byte at offset 0 shifts every field by one. The count test
            // here always passes after the earlier check.
            var _previousExceptionCode = bytes.Count >= 0x09 ? (GeneralExceptionCodes)bytes.GetUInt16(0x07) : default;

            // Consumes at least 9 bytes, or length + 1 if that is larger. Example: length 10
            // consumes 11 bytes, and anything after that becomes the remainder. Exactly consumed
            // input gives the shared empty array.
            remainingBytes = bytes.Count > Math.Max(0x09, length + 1) ? bytes.Skip(Math.Max(0x09, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return _previousExceptionCode;
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder("DevGetExceptionV2BootloaderDoubleExceptionResponse(");
            sb.Append($"Length: {Length}");
            sb.Append($", ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", PreviousExceptionCode: {PreviousExceptionCode}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Retrieves the bytes of the <see cref="DevGetExceptionV2BootloaderDoubleExceptionResponse"/> request.
        /// </summary>
        /// <returns>Byte array representing the <see cref="DevGetExceptionV2BootloaderDoubleExceptionResponse"/>.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
