/*
 * Wraps the reply to the copy-groups command, where bit 0 of the first byte selects the error form
 * (set) or the success form (clear). FromBytes hands the segment to the matching variant's
 * FromBytes, which validates it and reports the unconsumed tail. The constructor then trims the
 * stored bytes to the consumed part. ToErrorResponse and ToSuccessResponse re-parse those stored
 * bytes into the specific variant, returning null when the flag does not match. ToString prefers
 * whichever variant applies. For example, a first byte of 0x05 has bit 0 set, so it is treated as
 * an error.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiCopyGroupsByIdV1BaseResponse : ILpiCopyGroupsByIdV1BaseResponse
    {
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// Variant validation inside FromBytes can throw here, so a malformed first byte fails
        /// construction.
        /// </summary>
        public LpiCopyGroupsByIdV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (returnCode, responseByte) = FromBytes(rawBytes, out remainingBytes);

            // The kept length is the distance from the start of rawBytes to the start of
            // remainingBytes. This only measures the consumed bytes when remainingBytes views the
            // same array as rawBytes; with no tail, the whole segment is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            ReturnCode = returnCode;
            ResponseByte = responseByte;
            ReturnCode.ThrowIfOutOfBounds(nameof(ReturnCode), 0x00, 0xFF);
        }

        #region Implementation of ILpiCopyGroupsByIdV1BaseResponse

        public byte ReturnCode { get; }
        public byte ResponseByte { get; }
        /// <summary>
        /// Empty stored bytes give null. Otherwise a fresh error variant is built from the stored
        /// bytes, and its remaining output is discarded.
        /// </summary>
        public ILpiCopyGroupsByIdV1ErrorResponse ToErrorResponse()
        {
            if (_rawBytes.Count < 1) return null;

            // Check if ReturnCode is error case
            if (_rawBytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(_rawBytes),
                    "Data contains less than the minimum number of bytes for LpiCopyGroupsByIdV1");
            }

            if ((_rawBytes.Array[_rawBytes.Offset] & 0x01) != 0)
                return new LpiCopyGroupsByIdV1ErrorResponse(_rawBytes, out _);
            else
                return null;
        }

        /// <summary>
        /// Mirrors ToErrorResponse, but returns a success variant only when bit 0 is clear.
        /// </summary>
        public ILpiCopyGroupsByIdV1SuccessResponse ToSuccessResponse()
        {
            if (_rawBytes.Count < 1) return null;

            // Check if ReturnCode is success case
            if (_rawBytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(_rawBytes),
                    "Data contains less than the minimum number of bytes for LpiCopyGroupsByIdV1");
            }

            if ((_rawBytes.Array[_rawBytes.Offset] & 0x01) == 0)
                return new LpiCopyGroupsByIdV1SuccessResponse(_rawBytes, out _);
            else
                return null;
        }

        public static IReadOnlyList<byte> ToBytes(byte responseByte)
        {
            return new List<byte>
            {
                responseByte
            };
        }
        /// <summary>
        /// The two variant checks are mutually exclusive on bit 0, so exactly one sets
        /// remainingBytes for a non-empty segment. Both returned values are taken from the
        /// segment's first byte.
        /// </summary>
        public static (byte returnCode, byte responseByte) FromBytes(ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            var isErrorResponse = false;
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            if (bytes.Count >= 1 && (bytes.Array[bytes.Offset] & 0x01) != 0)
            {
                LpiCopyGroupsByIdV1ErrorResponse.FromBytes(bytes, out remainingBytes);
                isErrorResponse = true;
            }

            if (!isErrorResponse && bytes.Count >= 1 && (bytes.Array[bytes.Offset] & 0x01) == 0)
            {
                LpiCopyGroupsByIdV1SuccessResponse.FromBytes(bytes, out remainingBytes);
                isErrorResponse = true;
            }

            // Fall back to the base implementation
            var returnCode = bytes.Array[bytes.Offset];
            var responseByte = bytes.Array[bytes.Offset];

            return (returnCode, responseByte);
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Returns the error text first, then the success text, and uses the field dump only when
        /// neither variant applies.
        /// </summary>
        public override string ToString()
        {
            var outputStringBuilder = new System.Text.StringBuilder();

            var errorResponse = ToErrorResponse();
            if (errorResponse != null)
                return errorResponse.ToString();

            var successResponse = ToSuccessResponse();
            if (successResponse != null)
                return successResponse.ToString();


            if (outputStringBuilder.Length == 0)
            {
                outputStringBuilder.Append("LpiCopyGroupsByIdV1BaseResponse(");
                outputStringBuilder.Append($"ReturnCode: {ReturnCode}");
                outputStringBuilder.Append($", ResponseByte: {ResponseByte:X2}");
            }

            return outputStringBuilder.ToString();
        }

        #endregion

        #region Implementation of IPiccoloCommandResponse

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        #endregion
    }
}
