#region File Documenting Header

/*
****************************************************************************/
/** @file       DevGetExceptionV2BaseResponse.cs
 *  @ingroup    Protocol
 *  @brief      Class representing a DevGetExceptionV2 Response.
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
    /// Response <c>DevGetExceptionV2</c> of interface <see cref="IDevGetExceptionV2BaseResponse"/>.
    ///
    /// <para>
    /// Returns any exceptions that might have occurred during commandCore execution. Some exceptions may be caused by external issues like a low supply voltage or by an F4 malfunction.  Depending on the cause, the restart attempt might not be doomed to fail. Please reconnect to the F4 and try again.  The exceptionCore management clears all exceptions with this command. Therefore, this command supports also a restart of the application after a fatal exception.  Note: This commandCore shall replace <see href="#c-fw-behavior-get-exception-v1">GetException V1</see> commandCore for new projects.
    /// </para>
    /// </summary>
    internal class DevGetExceptionV2BaseResponse : IDevGetExceptionV2BaseResponse
    {
        #region Response Attributes

        /// <summary>
        /// Holds exactly the bytes this response consumed, so GetBytes and the To... conversions
        /// never see data that belongs to a following response.
        /// </summary>
        private readonly ArraySegment<UInt8> _rawBytes;

        public DevGetExceptionV2BaseResponse(
            ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {

            (
                var length,
                var exceptionGroup,
                var exceptionCode,
                var responseBytes
            ) = FromBytes(
                rawBytes,
                out remainingBytes);

            // When bytes remain after this response, the slice ends where they begin; otherwise
            // the whole input is kept. Example: input at offset 10 with remainder starting at
            // offset 23 keeps 13 bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, (remainingBytes.Offset - rawBytes.Offset)) : rawBytes;
            
            Length = length;
            ExceptionGroup = exceptionGroup;
            
            ExceptionCode = exceptionCode;
            
            ResponseBytes = responseBytes;
        }

        #endregion

        #region Response Properties

        /// <summary>
        /// Assigned in the constructor from the length byte that FromBytes returns.
        /// </summary>
        public UInt8 Length { get; }

        public ExceptionGroups ExceptionGroup { get; }

        public GeneralExceptionCodes ExceptionCode { get; }

        public IReadOnlyList<UInt8> ResponseBytes { get; }

        #endregion

        #region InheritingClass Functions

        /// <summary>
        /// Each To... conversion re-reads group at offset 1 and code at offset 3 as 16-bit values
        /// from the kept bytes. It returns null when the bytes are too short or the fields do not
        /// match, so callers must check for null.
        /// </summary>
        public IDevGetExceptionV2BootloaderDoubleExceptionResponse ToBootloaderDoubleExceptionResponse()
        {
            // Nine bytes is the minimum the bootloader double exception parser accepts; shorter
            // data would make it throw.
            if (_rawBytes.Count >= 9)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (GeneralExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.General && 
                    exceptionCode == GeneralExceptionCodes.BootloaderDoubleException)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2BootloaderDoubleExceptionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        public IDevGetExceptionV2CfxDoubleExceptionResponse ToCfxDoubleExceptionResponse()
        {
            if (_rawBytes.Count >= 9)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCfxExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx && 
                    exceptionCode == EzairoCfxExceptionCodes.Double)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2CfxDoubleExceptionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        /// <summary>
        /// Matches any Cfx group, so it also accepts the double and interim watchdog codes; callers
        /// wanting the specific kind must try those conversions first.
        /// </summary>
        public IDevGetExceptionV2CfxExceptionResponse ToCfxExceptionResponse()
        {
            // Requires 13 bytes, so a short Cfx report returns null here even though the group
            // matches.
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2CfxExceptionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        public IDevGetExceptionV2CfxInterimWatchdogResponse ToCfxInterimWatchdogResponse()
        {
            // Five bytes covers the length byte, group and code, the last field this check reads.
            if (_rawBytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCfxExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx && 
                    exceptionCode == EzairoCfxExceptionCodes.InterimWatchdog)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2CfxInterimWatchdogResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        /// <summary>
        /// Matches any Cm3 group, including the more specific watchdog, write error and Qp codes.
        /// </summary>
        public IDevGetExceptionV2Cm3ExceptionResponse ToCm3ExceptionResponse()
        {
            if (_rawBytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2Cm3ExceptionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        public IDevGetExceptionV2Cm3HardwareWatchdogResponse ToCm3HardwareWatchdogResponse()
        {
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.HardwareWatchdog)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2Cm3HardwareWatchdogResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        public IDevGetExceptionV2Cm3NvmWriteErrorResponse ToCm3NvmWriteErrorResponse()
        {
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.NvmWriteError)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2Cm3NvmWriteErrorResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        /// <summary>
        /// The only conversion with no length or field check; any failure inside the default parser
        /// is logged at debug level and turned into null.
        /// </summary>
        public IDevGetExceptionV2DefaultResponse ToDefaultResponse()
        {
            try
            {
                return new DevGetExceptionV2DefaultResponse(
                    _rawBytes,
                    out var _);
            }
            catch (Exception)
            {
                Logger.Common().BindCategory("PiccoloProtocol").Debug("Could not convert from DevGetExceptionV2BaseResponse to DevGetExceptionV2DefaultResponse");
                return null;
            }
        }
        public IDevGetExceptionV2GeneralResponse ToGeneralResponse()
        {
            if (_rawBytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.General)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2GeneralResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        /// <summary>
        /// The exception type word at offset 9 is read only after the 13-byte check, because it
        /// spans offsets 9 and 10.
        /// </summary>
        public IDevGetExceptionV2QpAssertionResponse ToQpAssertionResponse()
        {
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);
                var exceptionType = (EzairoCm3QpExceptionTypes)_rawBytes.GetUInt16(9);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException && 
                    exceptionType == EzairoCm3QpExceptionTypes.LineNumber)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2QpAssertionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        public IDevGetExceptionV2QpErrorResponse ToQpErrorResponse()
        {
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);
                var exceptionType = (EzairoCm3QpExceptionTypes)_rawBytes.GetUInt16(9);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException && 
                    exceptionType == EzairoCm3QpExceptionTypes.ErrorId)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2QpErrorResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        /// <summary>
        /// Matches both the assertion and error Qp types, so ToString tries the more specific
        /// conversions before this one.
        /// </summary>
        public IDevGetExceptionV2QpExceptionResponse ToQpExceptionResponse()
        {
            if (_rawBytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)_rawBytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)_rawBytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException)
                {
                    // Type identified, create concrete response
                    return new DevGetExceptionV2QpExceptionResponse(
                        _rawBytes, 
                        out var _);
                }
                // No match - return null
                return null;

            }

            return null;
        }
        #endregion

        #region Common Public Static Functions

        /// <summary>
        /// Copies the given bytes unchanged; no length byte or header is added here.
        /// </summary>
        public static IReadOnlyList<UInt8> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var dataBytes = new List<byte>();

            dataBytes.AddRange(responseBytes);

            return dataBytes;
        }

        /// <summary>
        /// Tries the concrete layouts from most to least specific and parses with the first that
        /// matches, so a broad group-only test never hides a more specific code. Reordering the
        /// blocks changes which parser runs and which remainder is reported. Each block is guarded
        /// by the minimum length of its layout.
        /// </summary>
        public static (
            UInt8 length, 
            ExceptionGroups exceptionGroup, 
            GeneralExceptionCodes exceptionCode, 
            IReadOnlyList<UInt8> responseBytes) FromBytes(
            ArraySegment<UInt8> bytes,
            out ArraySegment<UInt8> remainingBytes)
        {
            // Once set, later blocks are skipped, so only one parser ever runs and sets
            // remainingBytes.
            bool found  = false;
            // Records the fixed size of the matched layout; it is later compared with the length
            // byte plus one.
            int? responseLength = null;
            remainingBytes = default;

            if (bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);
                var exceptionType = (EzairoCm3QpExceptionTypes)bytes.GetUInt16(9);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException && 
                    exceptionType == EzairoCm3QpExceptionTypes.LineNumber)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2QpAssertionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);
                var exceptionType = (EzairoCm3QpExceptionTypes)bytes.GetUInt16(9);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException && 
                    exceptionType == EzairoCm3QpExceptionTypes.ErrorId)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2QpErrorResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.HardwareWatchdog)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2Cm3HardwareWatchdogResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.NvmWriteError)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2Cm3NvmWriteErrorResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCm3ExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3 && 
                    exceptionCode == EzairoCm3ExceptionCodes.QpException)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2QpExceptionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 9)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (GeneralExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.General && 
                    exceptionCode == GeneralExceptionCodes.BootloaderDoubleException)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2BootloaderDoubleExceptionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 9;
                }
            }

            if (!found && bytes.Count >= 9)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCfxExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx && 
                    exceptionCode == EzairoCfxExceptionCodes.Double)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2CfxDoubleExceptionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 9;
                }
            }

            if (!found && bytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
                var exceptionCode = (EzairoCfxExceptionCodes)bytes.GetUInt16(3);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx && 
                    exceptionCode == EzairoCfxExceptionCodes.InterimWatchdog)
                {
                    // Type identified, deserialize from bytes
                    DevGetExceptionV2CfxInterimWatchdogResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 5;
                }
            }

            if (!found && bytes.Count >= 13)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCfx)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2CfxExceptionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 13;
                }
            }

            if (!found && bytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.EzairoCm3)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2Cm3ExceptionResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 5;
                }
            }

            if (!found && bytes.Count >= 5)
            {
                // Extract discriminating fields
                var exceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);

                // Check discriminating fields to identify type
                if (exceptionGroup == ExceptionGroups.General)
                {
                    // Type identified, deserialize from bytes
                    _ = DevGetExceptionV2GeneralResponse.FromBytes(
                        bytes,
                        out remainingBytes);

                    // Mark concrete type identified to skip further processing within this function
                    found = true;

                    // Skip bytes identifiable as structure-specific content length
                    responseLength = 5;
                }
            }

            // Anything that matched no block falls back to the default parser, whose fixed size of
            // 21 is the largest layout. Errors thrown by that parser are not caught here.
            if (!found)
            {
                // Type cannot be identified or insufficient data present, deserialize generically from bytes
                _ = DevGetExceptionV2DefaultResponse.FromBytes(
                    bytes,
                    out remainingBytes);

                // Skip bytes identifiable as structure-specific content length (fallback: Greatest length)
                responseLength = 21;
            }

            // Length byte and protocol identifier are to be taken generically before applying bytes skipping
            var length = bytes.Array![bytes.Offset];

            // This checks against length, not length + 1, so it is one byte looser than the length
            // check in the concrete parsers.
            if (bytes.Count < length)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DevGetExceptionV2");
            }

            // Group and code are read without a length check of their own, so the chosen parser
            // must already have rejected inputs shorter than 5 bytes.
            var responseExceptionGroup = (ExceptionGroups)bytes.GetUInt16(1);
            // Casting to the general code enum keeps the raw 16-bit value even when it belongs to
            // a Cfx or Cm3 code set.
            var responseExceptionCode = (GeneralExceptionCodes)bytes.GetUInt16(3);

            // Takes the larger of the fixed layout size and the length byte plus one. Example:
            // length 8 with the bootloader layout gives max(9, 9) = 9 bytes; length 20 with the
            // same layout gives 21.
            var responseBytes = bytes.TakeRange(0, Math.Max((int)responseLength, length + 1)).ToArray();

            return (length, responseExceptionGroup, responseExceptionCode, responseBytes);
        }
        #endregion

        /// <summary>
        /// The conversions are tried in the same order as in FromBytes, so the text names the most
        /// specific matching kind.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            var qAssertionResponse = ToQpAssertionResponse();
            if (qAssertionResponse != null)
            {
                return qAssertionResponse.ToString();
            }
            var qErrorResponse = ToQpErrorResponse();
            if (qErrorResponse != null)
            {
                return qErrorResponse.ToString();
            }
            var hardwareWatchdogResponse = ToCm3HardwareWatchdogResponse();
            if (hardwareWatchdogResponse != null)
            {
                return hardwareWatchdogResponse.ToString();
            }
            var vErrorResponse = ToCm3NvmWriteErrorResponse();
            if (vErrorResponse != null)
            {
                return vErrorResponse.ToString();
            }
            var qExceptionResponse = ToQpExceptionResponse();
            if (qExceptionResponse != null)
            {
                return qExceptionResponse.ToString();
            }
            var bootloaderDoubleExceptionResponse = ToBootloaderDoubleExceptionResponse();
            if (bootloaderDoubleExceptionResponse != null)
            {
                return bootloaderDoubleExceptionResponse.ToString();
            }
            var cfxDoubleExceptionResponse = ToCfxDoubleExceptionResponse();
            if (cfxDoubleExceptionResponse != null)
            {
                return cfxDoubleExceptionResponse.ToString();
            }
            var cfxInterimWatchdogResponse = ToCfxInterimWatchdogResponse();
            if (cfxInterimWatchdogResponse != null)
            {
                return cfxInterimWatchdogResponse.ToString();
            }
            var cfxExceptionResponse = ToCfxExceptionResponse();
            if (cfxExceptionResponse != null)
            {
                return cfxExceptionResponse.ToString();
            }
            var cm3ExceptionResponse = ToCm3ExceptionResponse();
            if (cm3ExceptionResponse != null)
            {
                return cm3ExceptionResponse.ToString();
            }
            var generalResponse = ToGeneralResponse();
            if (generalResponse != null)
            {
                return generalResponse.ToString();
            }
            var defaultResponse = ToDefaultResponse();
            if (defaultResponse != null)
            {
                return defaultResponse.ToString();
            }

            // This is reached only when every conversion, including the default one, returned
            // null.
            if (sb.Length == 0)
            {
                sb.Append("DevGetExceptionV2BaseResponse(");
                sb.Append($"Length: {Length}");
                sb.Append($", ExceptionGroup: {ExceptionGroup}");
                sb.Append($", ExceptionCode: {ExceptionCode}");
                sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Retrieves the bytes of the <see cref="DevGetExceptionV2BaseResponse"/> request.
        /// </summary>
        /// <returns>Byte array representing the <see cref="DevGetExceptionV2BaseResponse"/>.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
