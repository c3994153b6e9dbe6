/*
 * Reads parameter arrays from a device by context and parameter id, and turns the packed bit-field
 * reply into typed arrays or a UTF-8 string. Each Create method asks the injected internal
 * get-parameter-array-by-id command for the request, then wraps its service, bytes and
 * programming-lock flag in an ExtendedPacketizationPiccoloCommand. That wrapper's decoder calls
 * back into the internal command to parse the reply. The Get…Async methods build such a command
 * and hand it to the command processor. Decoding runs TryDecodeArrayResponse, which checks the
 * error flag, and then UnpackAndDecodeParameterElementData, which walks the packed bits one
 * element at a time. Plain variants throw when the parameter is missing; Try variants report that
 * case as a false flag instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The only state is the two injected dependencies, so every call builds a fresh internal
    /// command and a fresh wrapper around it.
    /// </summary>
    internal class LpiGetParameterArrayByIdCommands : ILpiGetParameterArrayByIdCommands
    {
        /// <summary>
        /// Runs finished commands; only the Get…Async methods use it, and the Create methods return
        /// commands without sending them.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Supplies the request bytes and the first-stage parsing of the reply; every decoder
        /// lambda below parses through the command it created.
        /// </summary>
        private readonly IInternalLpiGetParameterArrayByIdV1Command _internalGetParameterArrayById;

        public LpiGetParameterArrayByIdCommands(IPiccoloCommandProcessor commandProcessor, IInternalLpiGetParameterArrayByIdV1Command internalGetParameterArrayById)
        {
            this._commandProcessor = commandProcessor;
            this._internalGetParameterArrayById = internalGetParameterArrayById;
        }

        /// <summary>
        /// Mirrors the internal command's support flag; nothing in this class checks it before
        /// building or sending a command.
        /// </summary>
        public bool IsSupported => this._internalGetParameterArrayById.IsSupported;

        /// <summary>
        /// Each Get…Async method pairs the matching Create method with ExecuteCommandAsync.
        /// startingElementIndex and elementCount default to 0 and reach the internal command
        /// unchanged, and that command decides what 0 means.
        /// </summary>
        public Task<byte[]> GetParameterByIdAsByteArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsByteArrayCommand(contextId, parameterId, startingElementIndex, elementCount));
        
        public Task<bool[]> GetParameterByIdAsBoolArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsBoolArrayCommand(contextId, parameterId, startingElementIndex, elementCount));
        
        public Task<int[]> GetParameterByIdAsIntArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsIntArrayCommand(contextId, parameterId, startingElementIndex, elementCount));
        
        public Task<double[]> GetParameterByIdAsDoubleArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsDoubleArrayCommand(contextId, parameterId, startingElementIndex, elementCount));
        
        public Task<DateTimeOffset[]> GetParameterByIdAsDateTimeOffsetArrayAsync(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, startingElementIndex, elementCount));
        
        /// <summary>
        /// The string read takes no range arguments; it always requests element 0 with count 0, the
        /// same values as the array defaults.
        /// </summary>
        public Task<string?> GetParameterByIdAsStringAsync(ushort contextId, ushort parameterId) =>
            this._commandProcessor.ExecuteCommandAsync(
                this.CreateReadParameterByIdAsStringCommand(contextId, parameterId));
        
        /// <summary>
        /// The lambda captures the internal command so the wrapper's reply is parsed by the same
        /// object that built the request. Only the element type given to DecodeArrayResponse
        /// differs among the five array builders, and a missing parameter throws.
        /// </summary>
        public IPiccoloCommand<bool[]> CreateReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<bool[]>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeArrayResponse<bool>(command, response, out remaining));
        }
        
        public IPiccoloCommand<byte[]> CreateReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeArrayResponse<byte>(command, response, out remaining));
        }
        
        public IPiccoloCommand<DateTimeOffset[]> CreateReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<DateTimeOffset[]>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeArrayResponse<DateTimeOffset>(command, response, out remaining));
        }
        
        public IPiccoloCommand<double[]> CreateReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<double[]>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeArrayResponse<double>(command, response, out remaining));
        }
        
        public IPiccoloCommand<int[]> CreateReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<int[]>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeArrayResponse<int>(command, response, out remaining));
        }

        /// <summary>
        /// Decodes the reply as bytes and then as UTF-8 text; a missing parameter throws rather
        /// than yielding null.
        /// </summary>
        public IPiccoloCommand<string?> CreateReadParameterByIdAsStringCommand(ushort contextId, ushort parameterId)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, 0, 0);
            return new ExtendedPacketizationPiccoloCommand<string?>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                    DecodeResponseAsString(command, response, out remaining));
        }

        /// <summary>
        /// The error code from TryDecodeResponseAsString is discarded. A false flag here can only
        /// mean ParameterNotFound, because every other error throws inside the decoder.
        /// </summary>
        public IPiccoloCommand<(bool HasParameter, string Value)> CreateTryReadParameterArrayAsStringCommand(ushort contextId, ushort parameterId)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, 0, 0);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, string? Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeResponseAsString(command, response, out remaining);
                    return (success, values);
                });
        }
        
        /// <summary>
        /// Every Try array builder follows this pattern: HasParameter is false and Values is null
        /// only when the device reports ParameterNotFound, and any other error still throws.
        /// </summary>
        public IPiccoloCommand<(bool HasParameter, bool[] Values)> CreateTryReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, bool[] Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeArrayResponse<bool>(command, response, out remaining);
                    return (success, values);
                });
        }

        public IPiccoloCommand<(bool HasParameter, byte[] Values)> CreateTryReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, byte[] Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeArrayResponse<byte>(command, response, out remaining);
                    return (success, values);
                });
        }
        
        public IPiccoloCommand<(bool HasParameter, DateTimeOffset[] Values)> CreateTryReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, DateTimeOffset[] Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeArrayResponse<DateTimeOffset>(command, response, out remaining);
                    return (success, values);
                });
        }

        public IPiccoloCommand<(bool HasParameter, double[] Values)> CreateTryReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, double[] Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeArrayResponse<double>(command, response, out remaining);
                    return (success, values);
                });
        }

        /// <summary>
        /// Same as the other Try builders, with the unpacked values converted to int.
        /// </summary>
        public IPiccoloCommand<(bool HasParameter, int[] Values)> CreateTryReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, ushort startingElementIndex = 0, ushort elementCount = 0)
        {
            var command = this._internalGetParameterArrayById.CreateCommand(contextId, parameterId, startingElementIndex, elementCount);
            return new ExtendedPacketizationPiccoloCommand<(bool Success, int[] Value)>(
                command.Service, command.CommandBytes, command.IsProgrammingLockRequired,
                (ArraySegment<byte> response, out ArraySegment<byte> remaining) =>
                {
                    var (success, _, values) = TryDecodeArrayResponse<int>(command, response, out remaining);
                    return (success, values);
                });
        }
        
        /// <summary>
        /// Parses the reply through the internal command and then takes one of three paths. If the
        /// error flag is set and the code is ParameterNotFound, it returns (false,
        /// ParameterNotFound, null). If the flag is set with any other code, it throws. If the flag
        /// is clear, it returns (true, Success, unpacked values). remainingBytes is set by
        /// DecodeResponse before any of these checks.
        /// </summary>
        private static (bool Success, LpiErrorCodes ErrorCode, T[]? Values) TryDecodeArrayResponse<T>(IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> command,
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Starts in the failure shape. The success path overwrites Success and Values, while
            // the error path changes only ErrorCode.
            var asTuple = (Success: false, ErrorCode: LpiErrorCodes.Success, Values: (T[]?) null);
            var details = command.DecodeResponse(responseFromAid, out remainingBytes);

            // Bit 0 of ReturnCode is the error flag, so any odd return code takes this branch.
            if ((details.ReturnCode & 1) != 0)
            {
                var errorResponse = details.ToErrorResponse();
                asTuple.ErrorCode = errorResponse.ErrorCode;
                
                if (errorResponse.ErrorCode is LpiErrorCodes.ParameterNotFound)
                {
                    return asTuple;
                }
                // Every error code other than ParameterNotFound ends decoding here.
                throw new InvalidOperationException(
                    FormattableString.Invariant($"The command resulted in an error: {errorResponse.ErrorCode}"));
            }
            
            // Error flag not set, check that AID didn't give a response that would be odd with the Error flag not set
            if (((LpiErrorCodes)(responseFromAid.GetItem(0) & 0xfc)) is not LpiErrorCodes.Success and var illegalCode)
            {
                // The 0xfc mask drops the two low bits of the raw first byte, so only its upper
                // six bits are compared with Success. A nonzero value there while the error flag
                // is clear is rejected as a malformed reply.
                throw new InvalidOperationException(FormattableString.Invariant($"Invalid response from aid. Error bit is not set, but returned error code {illegalCode}"));
            }
            
            asTuple.Success = true;
            var defaultResponse = details.ToDefaultResponse();
            // The element count comes from ElementsRead in the reply, not from the requested
            // count. Bit width and signedness also come from the reply.
            asTuple.Values = UnpackAndDecodeParameterElementData<T>(
                defaultResponse.Values.ToArray(defaultResponse.Values.Count), 
                details.BitWidth, details.ElementsRead, defaultResponse.Signed);

            return asTuple;
        }
        /// <summary>
        /// Turns the one case TryDecodeArrayResponse returns instead of throwing,
        /// ParameterNotFound, into the same exception type as every other error.
        /// </summary>
        private static T[] DecodeArrayResponse<T>(IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> command,
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var (success, errorCode, values) = TryDecodeArrayResponse<T>(command, responseFromAid, out remainingBytes);

            if (!success)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant($"The command resulted in an error: {errorCode}"));
            }

            // Non-null here because the success path always assigns Values.
            return values!;
        }

        /// <summary>
        /// Reads the parameter as a byte array, so the bit width and signedness from the reply
        /// still drive unpacking before the text is built.
        /// </summary>
        private static (bool Success, LpiErrorCodes ErrorCode, string? Value) TryDecodeResponseAsString(
            IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> command,
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var (success, errorCode, bytes) = TryDecodeArrayResponse<byte>(command, responseFromAid, out remainingBytes);
            // Trailing NUL characters are trimmed, but NULs in the middle are kept. For example,
            // bytes 0x41 0x42 0x00 0x00 give "AB".
            string? values = success ? Encoding.UTF8.GetString(bytes!).TrimEnd('\0') : null;
            return (success, errorCode, values);
        }

        /// <summary>
        /// Throwing wrapper for text, matching DecodeArrayResponse; on success the value comes from
        /// UTF8.GetString and is not null.
        /// </summary>
        private static string? DecodeResponseAsString(
            IPiccoloCommand<IInternalLpiGetParameterArrayByIdV1BaseResponse> command,
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var (success, errorCode, values) = TryDecodeResponseAsString(command, responseFromAid, out remainingBytes);

            if (!success)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant($"The command resulted in an error: {errorCode}"));
            }

            return values;
        }
        
        /// <summary>
        /// Walks a tightly packed bit stream in which elements are bitsPerElement wide and may
        /// straddle byte boundaries. byteIndex and bitOffset together mark where the next element
        /// starts.
        /// </summary>
        private static T[] UnpackAndDecodeParameterElementData<T>(byte[] packedParameterData, int bitsPerElement, ushort elementCount, bool isSigned)
        {
            var byteIndex = 0;
            var bitOffset = 0;
            
            // Capacity equals the element count. With elementCount 0 the loop is skipped and an
            // empty array is returned.
            var resultList = new List<T>(elementCount);

            for (var i = 0; i < elementCount; i++)
            {
                // Reads, starting at byteIndex, the number of bytes AddressRange.GetByteCount
                // gives for the bits from bitOffset to the end of this element.
                var extractedValue = NonCompressedLogicalParameterCodec.GetRightAlignedUnsignedLong(
                    packedParameterData, byteIndex,
                    AddressRange.GetByteCount(bitOffset + bitsPerElement));

                // The mask keeps bitsPerElement bits, starting bitOffset bits below the top of the
                // 64-bit value. With 12 bits at offset 0 it is 0xFFF0000000000000, and at offset 4
                // it is 0x0FFF000000000000.
                var bitMask = ( ulong.MaxValue << ( 64 - bitsPerElement ) ) >> bitOffset; 
                
                if ( isSigned )
                {
                    // Shifting left by bitOffset moves the field to the top. The arithmetic right
                    // shift of the long then sign-extends it down to the low bits. The result
                    // passes through int before ConvertTo.
                    var value = (int)( (long)( ( extractedValue & bitMask ) << bitOffset ) >> ( 64 - bitsPerElement ) );
                    resultList.Add(value.ConvertTo<T>());  
                }
                else
                {
                    // Moves the masked bits straight down to the low end. With 12 bits at offset
                    // 4, the shift is 64 - 12 - 4 = 48.
                    var value = ( extractedValue & bitMask ) >> ( 64 - bitsPerElement - bitOffset );
                    resultList.Add( value.ConvertTo<T>() );
                }
                
                // With 12-bit elements, the first element advances byteIndex by 1 and leaves
                // bitOffset at 4. The second advances by (4 + 12) / 8 = 2 and returns bitOffset to
                // 0.
                byteIndex += ( bitOffset + bitsPerElement ) / 8;
                bitOffset = ( bitOffset + bitsPerElement ) % 8;
            }

            return resultList.ToArray();
        }
    }
}
