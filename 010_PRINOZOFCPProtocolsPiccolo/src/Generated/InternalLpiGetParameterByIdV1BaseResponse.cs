/*
 * Decodes a reply to LpiGetParameterByIdV1 without knowing in advance whether it succeeded, and
 * converts it to the matching specific response on demand. FromBytes picks a layout from the
 * length and bit 0 of the first byte: success for at least 5 bytes with the bit clear, error when
 * the bit is set, otherwise the default layout. The chosen decoder is run only to learn how many
 * bytes the reply spans. The constructor stores that span, the first byte as ReturnCode and a copy
 * of the bytes. ToSuccessResponse, ToErrorResponse and ToDefaultResponse reparse the stored span,
 * and ToString shows the first one that applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiGetParameterByIdV1BaseResponse : IInternalLpiGetParameterByIdV1BaseResponse
    {
        /// <summary>
        /// The consumed slice of the input, which the To…Response methods reparse.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public InternalLpiGetParameterByIdV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (returnCode, responseBytes) = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ?
                new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;

            ReturnCode = returnCode;
            ResponseBytes = responseBytes;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ReturnCode, nameof(ReturnCode), byte.MinValue, byte.MaxValue);
        }

        public byte ReturnCode
        {
            get;
        }

        public IReadOnlyList<byte> ResponseBytes
        {
            get;
        }

        /// <summary>
        /// Any parse failure is swallowed: it is logged at debug level under the PiccoloProtocol
        /// category and null is returned.
        /// </summary>
        public IInternalLpiGetParameterByIdV1DefaultResponse ToDefaultResponse()
        {
            try
            {
                return new InternalLpiGetParameterByIdV1DefaultResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger)Logger.Common())
                    .BindCategory("PiccoloProtocol")
                    .Debug($"Could not convert from LpiGetParameterByIdV1BaseResponse to {nameof(InternalLpiGetParameterByIdV1DefaultResponse)}");
                return null;
            }
        }

        public IInternalLpiGetParameterByIdV1ErrorResponse ToErrorResponse()
        {
            // Mirrors the test FromBytes uses for the error layout: at least one byte with bit 0
            // set.
            if (_rawBytes.Count < 1)
            {
                return null;
            }

            if ((_rawBytes.Array[_rawBytes.Offset] & 0x01) != 0)
            {
                return new InternalLpiGetParameterByIdV1ErrorResponse(_rawBytes, out _);
            }

            return null;
        }

        public IInternalLpiGetParameterByIdV1SuccessResponse ToSuccessResponse()
        {
            // Requires the same 5-byte minimum and clear bit 0 that FromBytes uses to choose the
            // success layout; otherwise returns null.
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            if ((_rawBytes.Array[_rawBytes.Offset] & 0x01) == 0)
            {
                return new InternalLpiGetParameterByIdV1SuccessResponse(_rawBytes, out _);
            }

            return null;
        }

        /// <summary>
        /// Writes the stored response bytes back unchanged, as one copied list.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var data = new List<byte>();
            data.AddRange(responseBytes);
            return data;
        }

        public static (byte returnCode, IReadOnlyList<byte> responseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var decoderFound = false;
            int? minimumMessageSize = null;
            // Success is tried first. Its decoded values are discarded, and only remainingBytes is
            // kept to measure how long the reply is.
            if (bytes.Count >= 5 && (bytes.Array[bytes.Offset] & 0x01) == 0)
            {
                InternalLpiGetParameterByIdV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                decoderFound = true;
                minimumMessageSize = 5;
            }
            if (!decoderFound && bytes.Count >= 1 && (bytes.Array[bytes.Offset] & 0x01) != 0)
            {
                InternalLpiGetParameterByIdV1ErrorResponse.FromBytes(bytes, out remainingBytes);
                decoderFound = true;
                minimumMessageSize = 1;
            }
            if (!decoderFound)
            {
                InternalLpiGetParameterByIdV1DefaultResponse.FromBytes(bytes, out remainingBytes);
                // Fallback for a clear bit 0 with fewer than 5 bytes, which is below the success
                // branch's threshold.
                minimumMessageSize = 5;
            }
            // ReturnCode is the whole first byte, flag bits included, not just the error bit.
            var returnCode = bytes.Array[bytes.Offset];
            // The span is the bytes consumed, but never less than the chosen layout's minimum. For
            // example, a 7-byte success reply that leaves 2 bytes gives max(5, 5) = 5 bytes.
            var responseBytes = bytes.TakeRange(0, Math.Max(minimumMessageSize.Value, bytes.Count - remainingBytes.Count)).ToArray();
            return (returnCode, responseBytes);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Tries success, then error, then default, so the first interpretation that builds
            // decides the text.
            var asInternalLpiGetParameterByIdV1SuccessResponse = ToSuccessResponse();
            if (asInternalLpiGetParameterByIdV1SuccessResponse != null)
            {
                return asInternalLpiGetParameterByIdV1SuccessResponse.ToString();
            }
            var asInternalLpiGetParameterByIdV1ErrorResponse = ToErrorResponse();
            if (asInternalLpiGetParameterByIdV1ErrorResponse != null)
            {
                return asInternalLpiGetParameterByIdV1ErrorResponse.ToString();
            }
            var asInternalLpiGetParameterByIdV1DefaultResponse = ToDefaultResponse();
            if (asInternalLpiGetParameterByIdV1DefaultResponse != null)
            {
                return asInternalLpiGetParameterByIdV1DefaultResponse.ToString();
            }
            // Reached when no specific response could be built; the raw return code and bytes are
            // shown instead.
            if (sb.Length == 0)
            {
                sb.Append("LpiGetParameterByIdV1BaseResponse(");
                sb.Append($"ReturnCode: {ReturnCode}");
                sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
