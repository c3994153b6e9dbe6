/*
 * Parses a four-byte reply header made of a return code, a 16-bit elements-read count and a bit
 * width, and offers three more specific views of the same bytes, chosen by bit 0 of the first
 * byte. FromBytes first runs the matching specific type's FromBytes to validate and set
 * remainingBytes, then reads the header itself. The constructor keeps the consumed slice, and
 * ToErrorResponse, ToSuccessResponse and ToDefaultResponse each re-parse that slice. ToString
 * tries the error view first, then success, then default, and falls back to its own fields.
 */
#pragma warning disable 618
#pragma warning disable 1591

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base type containing all fields for the LpiSaveParameterArrayByIdV1 response.
    /// Use it to decode the response from the aid and convert it to <see cref="ILpiSaveParameterArrayByIdV1DefaultResponse"/> or <see cref="ILpiSaveParameterArrayByIdV1SuccessResponse"/> or <see cref="ILpiSaveParameterArrayByIdV1ErrorResponse"/>
    /// </summary>
    internal class LpiSaveParameterArrayByIdV1BaseResponse :
        ILpiSaveParameterArrayByIdV1BaseResponse
    {
        /// <summary>
        /// View over the caller's array covering the bytes consumed by this response, which is what
        /// each To...Response method re-parses.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public LpiSaveParameterArrayByIdV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte returnCode,
            ushort elementsRead,
            byte bitWidth,
IReadOnlyList<byte> responseBytes) = FromBytes(
                rawBytes,
                out remainingBytes);

            // With trailing data, the view ends where the tail starts; with none, the whole input
            // is kept. The offset subtraction assumes the tail shares rawBytes' array.
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            ReturnCode = returnCode;
            ElementsRead = elementsRead;
            BitWidth = bitWidth;
ResponseBytes = responseBytes;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ReturnCode, nameof(ReturnCode), byte.MinValue, byte.MaxValue);
PiccoloProtocolExtensions.ThrowIfOutOfBounds(ElementsRead, nameof(ElementsRead), ushort.MinValue, ushort.MaxValue);
PiccoloProtocolExtensions.ThrowIfOutOfBounds(BitWidth, nameof(BitWidth), byte.MinValue, byte.MaxValue);
        }

        /// <summary>
        /// 0x00 : Successful exit
        /// 0xFF : Failure to save multiple elements
        /// </summary>
        public byte ReturnCode { get;  }
        /// <summary>
        /// Number of elements read
        /// </summary>
        public ushort ElementsRead { get;  }
        /// <summary>
        /// Bit width of each element
        /// </summary>
        public byte BitWidth { get;  }
        /// <summary>
        /// Copy of the consumed bytes, at least the four header bytes, produced by FromBytes.
        /// </summary>
        public IReadOnlyList<byte> ResponseBytes { get;  }

        /// <summary>
        /// Unlike the other two views, this one checks neither the length nor bit 0; any parsing
        /// exception is caught, logged at debug level on a category-bound common logger, and turned
        /// into null.
        /// </summary>
        public ILpiSaveParameterArrayByIdV1DefaultResponse ToDefaultResponse()
        {
            try
            {
                return new Generated.LpiSaveParameterArrayByIdV1DefaultResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger)Logger.Common()).BindCategory("PiccoloProtocol").Debug("Could not convert from LpiSaveParameterArrayByIdV1BaseResponse to LpiSaveParameterArrayByIdV1DefaultResponse");
                return null;
            }
        }

        public Generated.ILpiSaveParameterArrayByIdV1ErrorResponse ToErrorResponse()
        {
            // Fewer than four bytes gives null instead of an exception.
            if (_rawBytes.Count < 4)
            {
                return null;
            }

            // Bit 0 set selects the error view. The success view tests the opposite value, so for
            // four or more bytes exactly one of the two returns non-null.
            if ((_rawBytes.Array[_rawBytes.Offset] & (1 << 0)) != 0)
            {
                return new LpiSaveParameterArrayByIdV1ErrorResponse(_rawBytes, out _);
            }

            return null;
        }

        public Generated.ILpiSaveParameterArrayByIdV1SuccessResponse ToSuccessResponse()
        {
            if (_rawBytes.Count < 4)
            {
                return null;
            }

            // Bit 0 clear selects the success view; the length check above applies to both views
            // alike.
            if ((_rawBytes.Array[_rawBytes.Offset] & (1 << 0)) == 0)
            {
                return new LpiSaveParameterArrayByIdV1SuccessResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// Copies responseBytes unchanged; no header fields are written separately, so the list
        /// must already contain them.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            List<byte> retVal = new List<byte>();
            retVal.AddRange(responseBytes);
            return retVal;
        }

        public static (byte returnCode, ushort elementsRead, byte bitWidth, IReadOnlyList<byte> responseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // validBytes ensures that at most one of the specific parsers below runs.
            bool validBytes = false;
            int? responseSize = default;
            // Any exception thrown by the chosen specific parser propagates out, and from there
            // out of the constructor.
            remainingBytes = default;


            // Verify if the bytes belongs to ErrorResponse
            if (bytes.Count >= 4 && (bytes.Array[bytes.Offset] & (1 << 0)) != 0)
            {
                // The parsed values are discarded; the call serves only to validate the bytes and
                // set remainingBytes.
                Generated.LpiSaveParameterArrayByIdV1ErrorResponse.FromBytes(bytes, out remainingBytes);
                validBytes = true;

                // Each branch sets four, which is the minimum length for ResponseBytes below.
                responseSize = 4;
            }
            // Verify if the bytes belongs to SuccessResponse
            if (!validBytes && bytes.Count >= 4 && (bytes.Array[bytes.Offset] & (1 << 0)) == 0)
            {
                // Reached only when the error branch did not run and bit 0 is clear.
                Generated.LpiSaveParameterArrayByIdV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                validBytes = true;

                responseSize = 4;
            }

            // If bytes does not belong to specific responses, consider the DefaultResponse and get responseSize parsing the response
            if (!validBytes)
            {
                // Reached only with fewer than four bytes, because the two tests above cover both
                // values of bit 0 once four bytes exist.
                Generated.LpiSaveParameterArrayByIdV1DefaultResponse.FromBytes(bytes, out remainingBytes);

                responseSize = 4;
            }

            // The header is read directly from the input whichever branch ran: return code at
            // offset 0, count at offsets 1 and 2, bit width at offset 3.
            byte returnCode = bytes.Array[bytes.Offset];
            ushort elementsRead = bytes.GetUInt16(1, true);
            byte bitWidth = bytes.Array[bytes.Offset + 3];

            // Takes at least the 4 header bytes, or the consumed length when that is
            // larger. For example, 4 consumed bytes out of 10 give max(4, 4) = 4 bytes.
            byte[] responseBytes = bytes.TakeRange(0, Math.Max(responseSize.Value, bytes.Count - remainingBytes.Count)).ToArray();

            return (
                returnCode,
                elementsRead,
bitWidth,
responseBytes
            );
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // The order of preference is error, then success, then default; the first non-null
            // view supplies the text.
            var errorResponse = ToErrorResponse();

            if (errorResponse != null)
            {
                return errorResponse.ToString();
            }

            var successResponse = ToSuccessResponse();

            if (successResponse != null)
            {
                return successResponse.ToString();
            }

            // The default view is null whenever its parser threw, so the method then falls through
            // to the base fields.
            var defaultResponse = ToDefaultResponse();

            if (defaultResponse != null)
            {
                return defaultResponse.ToString();
            }

            // Reached only when no view could be built; the builder is still empty, so this branch
            // writes the base fields.
            if (stringBuilder.Length == 0)
            {
                stringBuilder.Append("LpiSaveParameterArrayByIdV1BaseResponse(");

                stringBuilder.Append(FormattableString.Invariant($"ReturnCode: {ReturnCode}"));
                stringBuilder.Append(FormattableString.Invariant($", ElementsRead: {ElementsRead}"));
                stringBuilder.Append(FormattableString.Invariant($", BitWidth: {BitWidth}"));
                stringBuilder.Append(FormattableString.Invariant($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}"));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the consumed view, not ResponseBytes; later writes to the caller's array show
        /// through it.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

    } // internal class LpiSaveParameterArrayByIdV1BaseResponse
}
