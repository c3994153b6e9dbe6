/*
 * Decodes the AID's reply to DebugGetEnumInfoV1 into an error flag, an error code and four 16-bit
 * indices, and can encode the same values back into that layout. The constructor runs FromBytes on
 * the incoming segment, keeps only the bytes this response consumed as _rawBytes, and passes
 * whatever follows back through remainingBytes so the caller can keep parsing. FromBytes throws
 * when the error bit or the error code is set, so a constructed response always carries Error
 * false and ErrorCode 0. ToString and GetBytes expose the decoded values and the consumed bytes
 * for logging.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Response from AID.
    /// 
    /// CZ rozhraní:
    /// 
    /// &lt;ufm:user_func_header&gt;
    /// 
    /// NAME: DebugGetEnumInfoV1
    /// 
    /// DESCRIPTION -------------------------------------------------------------
    /// 
    /// Gets enum
    /// 
    /// 
    /// ARGUMENTS ---------------------------------------------------------------
    /// 
    ///   None
    /// 
    /// RETURN VALUE-------------------------------------------------------------
    /// 
    ///   None
    /// 
    /// ERROR CODES --------------------------------------------------------------
    /// 
    /// As defined in Piccolo Supervisor specification, section 17.6.
    /// 
    /// ENVIRONMENT --------------------------------------------------------------
    /// 
    /// Hardware           PICOLO Aid, LPI IFAC board
    /// Firmware           DBG_CMD specification
    /// Memory restriction 5000 bytes in AID memory
    /// Multitasking       -
    /// Reentrancy         INTR_LOCKS = 1, TASK_STACK = 30
    /// Execution time     fixed
    /// 
    /// HISTORY ------------------------------------------------------------------
    /// 
    /// &lt;/ufm:user_func_header&gt;
    /// 
    /// </summary>
    internal class DebugGetEnumInfoV1Response : IDebugGetEnumInfoV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        
        public DebugGetEnumInfoV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, ushort parameterIndex, ushort enumItemIndex) = FromBytes(rawBytes, out remainingBytes);
            // Keeps only the consumed part of the reply: with offset 0, length byte 9 and 12 bytes
            // received, remainingBytes starts at offset 10, so _rawBytes covers 10 bytes; when
            // nothing follows, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Error = error;
            ErrorCode = errorCode;
            ContextIndex = contextIndex;
            GroupIndex = groupIndex;
            ParameterIndex = parameterIndex;
            EnumItemIndex = enumItemIndex;
            
            ContextIndex.ThrowIfOutOfBounds(nameof(ContextIndex), 0, 0xffff);
            GroupIndex.ThrowIfOutOfBounds(nameof(GroupIndex), 0, 0xffff);
            ParameterIndex.ThrowIfOutOfBounds(nameof(ParameterIndex), 0, 0xffff);
            EnumItemIndex.ThrowIfOutOfBounds(nameof(EnumItemIndex), 0, 0xffff);
        }

        public byte Length { get; }
        public bool Error { get; }
        public LpiErrorCodes ErrorCode { get; }
        public ushort ContextIndex { get; }
        public ushort GroupIndex { get; }
        public ushort ParameterIndex { get; }
        public ushort EnumItemIndex { get; }

        /// <summary>
        /// Produces 10 bytes: a length byte of 9 counting the bytes after it, one status byte, then
        /// the four indices as big-endian 16-bit values.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, ushort parameterIndex, ushort enumItemIndex)
        {
            var bytes = new List<byte>();
            byte length = 0x09;
            bytes.Add(length);
            byte errorByte = 0;
            if (error)
            {
                errorByte = (byte) (errorByte | 0x01);
            }
            // Bit 0 holds the error flag and bits 2–7 hold the code, so only codes 0–63 survive
            // the cast to byte; for example, error true with code 3 gives 0x01 | 0x0C = 0x0D.
            errorByte = (byte) (errorByte | ((byte) errorCode) << 2);
            bytes.Add(errorByte);
            bytes.AddRange(contextIndex.ToBigEndianBytes(2));
            bytes.AddRange(groupIndex.ToBigEndianBytes(2));
            bytes.AddRange(parameterIndex.ToBigEndianBytes(2));
            bytes.AddRange(enumItemIndex.ToBigEndianBytes(2));
            
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }

        public static (byte length, bool error, LpiErrorCodes errorCode, ushort contextIndex, ushort groupIndex, ushort parameterIndex, ushort enumItemIndex) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least the length byte must be present before anything else is read.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DebugGetEnumInfoV1");
            }

            byte length = bytes.Array[bytes.Offset];
            // The length byte counts the bytes after itself, so a length of 9 requires at least 10
            // bytes.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DebugGetEnumInfoV1");
            }
            
            // A set error bit is rejected here instead of being returned to the caller.
            bool error = bytes.Count < 2 ? false : ((bytes.Array[bytes.Offset + 1] & 1) != 0);
            if (error) throw new ArgumentOutOfRangeException(nameof(error), FormattableString.Invariant($"Unexpected value {error}"));
            
            // Masking with 0xfc and shifting right by 2 reverses the packing in ToBytes; any
            // non-zero code throws.
            LpiErrorCodes errorCode = (LpiErrorCodes) (bytes.Count < 2 ? (byte) 0 : ((byte) ((byte) (bytes.Array[bytes.Offset + 1] & 0xfc)) >> 2));
            if (errorCode != (LpiErrorCodes) 0) throw new ArgumentOutOfRangeException(nameof(errorCode), FormattableString.Invariant($"Unexpected enum value {errorCode}"));
            
            // Each index is read at offsets 2, 4, 6 and 8 and falls back to 0 when the segment is
            // too short; whether a field is read depends on the segment's count, not on the length
            // byte.
            ushort contextIndex = bytes.Count < 4 ? (ushort) 0 : bytes.GetUInt16(2, true);
            ushort groupIndex = bytes.Count < 6 ? (ushort) 0 : bytes.GetUInt16(4, true);
            ushort parameterIndex = bytes.Count < 8 ? (ushort) 0 : bytes.GetUInt16(6, true);
            ushort enumItemIndex = bytes.Count < 10 ? (ushort) 0 : bytes.GetUInt16(8, true);
            
            // Skips the length byte plus length bytes: with 12 bytes and length 9, 10 are skipped
            // and 2 remain; with exactly 10 bytes, the remainder is empty.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, error, errorCode, contextIndex, groupIndex, parameterIndex, enumItemIndex);
        }

        /// <summary>
        /// DecodeResponseFromAid logs this text at debug level after every successful decode.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("DebugGetEnumInfoV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Error: {Error}");
            sb.Append($", ErrorCode: {ErrorCode}");
            sb.Append($", ContextIndex: {ContextIndex}");
            sb.Append($", GroupIndex: {GroupIndex}");
            sb.Append($", ParameterIndex: {ParameterIndex}");
            sb.Append($", EnumItemIndex: {EnumItemIndex}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the bytes this response consumed, never the trailing bytes handed back
        /// through remainingBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
