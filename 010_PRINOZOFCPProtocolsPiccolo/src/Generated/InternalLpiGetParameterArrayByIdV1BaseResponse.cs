/*
 * Wraps one reply to a parameter-array read by id, keeping the bytes it consumed and exposing the
 * return code, element count, bit width and those bytes. FromBytes chooses a variant by the low
 * bit of the first byte and lets the error, success or default parser decide where the reply ends.
 * It then reads the four header bytes itself, whichever variant was chosen. The constructor keeps
 * only the consumed span. ToErrorResponse, ToSuccessResponse and ToDefaultResponse each parse that
 * span again into a more specific type. ToString tries those conversions in the same order
 * FromBytes uses and falls back to printing the header fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterArrayByIdV1BaseResponse : IInternalLpiGetParameterArrayByIdV1BaseResponse
    {
        /// <summary>
        /// The slice of the input this reply consumed; it shares the caller's array, so the
        /// conversions and GetBytes all see those same bytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiGetParameterArrayByIdV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (returnCode, elementsRead, bitWidth, responseBytes) = FromBytes(rawBytes, out remainingBytes);
            // When the parser left a remainder, only the consumed bytes are kept: an input at
            // offset 10 holding 12 bytes, with a remainder starting at offset 18, keeps 8 bytes.
            // With no remainder the whole input is kept. The subtraction relies on the remainder
            // pointing into the same array as the input.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            ReturnCode = returnCode;
            ElementsRead = elementsRead;
            BitWidth = bitWidth;
            ResponseBytes = responseBytes;

            ReturnCode.ThrowIfOutOfBounds(nameof(ReturnCode), (byte) 0x00, (byte) 0xff);
            ElementsRead.ThrowIfOutOfBounds(nameof(ElementsRead), (ushort) 0x0000, (ushort) 0xffff);
            BitWidth.ThrowIfOutOfBounds(nameof(BitWidth), (byte) 0x00, (byte) 0xff);
        }

        public byte ReturnCode { get; }
        public ushort ElementsRead { get; }
        public byte BitWidth { get; }
        public IReadOnlyList<byte> ResponseBytes { get; }

        public IInternalLpiGetParameterArrayByIdV1DefaultResponse ToDefaultResponse()
        {
            try
            {
                // Any exception from the default parser becomes a debug log line and a null
                // result, so callers test for null rather than catching.
                return new InternalLpiGetParameterArrayByIdV1DefaultResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger) Logger.Common()).BindCategory("PiccoloProtocol").Debug($"Could not convert from LpiGetParameterArrayByIdV1BaseResponse to InternalLpiGetParameterArrayByIdV1DefaultResponse");
                return null;
            }
        }
        public IInternalLpiGetParameterArrayByIdV1ErrorResponse ToErrorResponse()
        {
            // A reply shorter than the four header bytes yields null instead of an error object.
            if (_rawBytes.Count < 4)
                return null;

            if (_rawBytes.Count < 4)
                throw new ArgumentOutOfRangeException(paramName: nameof(_rawBytes), message: "Data contains less than the minimum number of bytes for LpiGetParameterArrayByIdV1");

            // A set low bit in the first byte (the return code) marks an error reply.
            // ToSuccessResponse takes the clear case, so the two tests are complementary.
            if ((_rawBytes.Array[_rawBytes.Offset] & 1) != 0)
                return new InternalLpiGetParameterArrayByIdV1ErrorResponse(_rawBytes, out _);

            return null;
        }
        public IInternalLpiGetParameterArrayByIdV1SuccessResponse ToSuccessResponse()
        {
            if (_rawBytes.Count < 4)
                return null;

            if (_rawBytes.Count < 4)
                throw new ArgumentOutOfRangeException(paramName: nameof(_rawBytes), message: "Data contains less than the minimum number of bytes for LpiGetParameterArrayByIdV1");

            if ((_rawBytes.Array[_rawBytes.Offset] & 1) == 0)
                return new InternalLpiGetParameterArrayByIdV1SuccessResponse(_rawBytes, out _);

            return null;
        }

        /// <summary>
        /// Writes only the given bytes into a new list. For a list produced by FromBytes, the four
        /// header bytes are already at its start.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        public static (byte returnCode, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> responseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            remainingBytes = default;
            var found = false;
            int? parsedLength = null;
            // Selection: with at least four bytes and the low bit of byte 0 set, the error parser
            // runs; with that bit clear, the success parser runs; a shorter input goes to the
            // default parser. The chosen parser's value is discarded, and only its remainder is
            // used to find the end of this reply.
            if (bytes.Count >= 4 && (bytes.Array[bytes.Offset] & 1) != 0)
            {
                InternalLpiGetParameterArrayByIdV1ErrorResponse.FromBytes(bytes, out remainingBytes);
                found = true;
                parsedLength = 4;
            }

            if (!found && bytes.Count >= 4 && (bytes.Array[bytes.Offset] & 1) == 0)
            {
                InternalLpiGetParameterArrayByIdV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                found = true;
                parsedLength = 4;
            }

            if (!found)
            {
                InternalLpiGetParameterArrayByIdV1DefaultResponse.FromBytes(bytes, out remainingBytes);
                parsedLength = 4;
            }

            // Header layout: byte 0 is the return code, bytes 1 and 2 are the element count, and
            // byte 3 is the bit width.
            var returnCode = bytes.Array[bytes.Offset];
            var elementsRead = bytes.GetUInt16(1, true);
            var bitWidth = bytes.Array[bytes.Offset + 3];
            // Takes at least the four header bytes, e.g. a 6-byte reply with an empty remainder
            // gives Max(4, 6), so TakeRange is asked for 6 bytes.
            var responseBytes = bytes
                .TakeRange(0, Math.Max(parsedLength.Value, bytes.Count - remainingBytes.Count))
                .ToArray();

            return (returnCode, elementsRead, bitWidth, responseBytes);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Error, success and default are tried in that order, and the first non-null result
            // supplies the text.
            var errorResponse = ToErrorResponse();
            if (errorResponse != null)
                return errorResponse.ToString();

            var successResponse = ToSuccessResponse();
            if (successResponse != null)
                return successResponse.ToString();

            var defaultResponse = ToDefaultResponse();
            if (defaultResponse != null)
                return defaultResponse.ToString();

            // Reached only when none of the conversions produced an object, such as a reply under
            // four bytes whose default parse failed.
            if (sb.Length == 0)
            {
                sb.Append($"LpiGetParameterArrayByIdV1BaseResponse(");
                sb.Append($"ReturnCode: {ReturnCode}");
                sb.Append($", ElementsRead: {ElementsRead}");
                sb.Append($", BitWidth: {BitWidth}");
                sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the consumed span itself, not a copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
