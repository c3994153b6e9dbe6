/*
 * Builds a base DFU package response from payload bytes by adding the three-byte big-endian length
 * field the parser expects first.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// Class:     AfsReadDfuPackageV1BaseResponseTestHelpers
    /// Namespace: PRINOZO.FCP.Protocols.Piccolo.Generated
    public static class AfsReadDfuPackageV1BaseResponseTestHelpers
    {
        public static IAfsReadDfuPackageV1BaseResponse CreateResponseFromBytes(byte[] responseBytesWithoutFileLengthField)
        {
            // Three bytes are always reserved, so a null or empty payload becomes three zero
            // bytes, a zero length.
            var responseBytes = new byte[(responseBytesWithoutFileLengthField?.Length ?? 0) + 3];
            if (responseBytesWithoutFileLengthField?.Length > 0)
            {
                // Copies the first three bytes of the length; for a 5-byte payload the buffer is
                // 00 00 05 followed by the payload.
                Array.Copy(responseBytesWithoutFileLengthField.Length.ToBigEndianBytes(3), responseBytes, 3);
                Array.Copy(responseBytesWithoutFileLengthField, 0, responseBytes, 3, responseBytesWithoutFileLengthField.Length);
            }

            ArraySegment<byte> remainingBytes;
            return new AfsReadDfuPackageV1BaseResponse(new ArraySegment<byte>(responseBytes), out remainingBytes);
        }
    }
}
