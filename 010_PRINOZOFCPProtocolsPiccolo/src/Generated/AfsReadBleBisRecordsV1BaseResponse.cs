/*
 * Separates one reply from any bytes that follow it, using the 24-bit length at the reply's start,
 * and offers typed views of that reply. FromBytes checks bytes 3 to 6 for command code 0x03 with
 * zero fragment offset, more-fragments flag and response code. It delegates to the BleBisRecordsV1
 * parser when they match and to the empty-response parser otherwise, and it takes the remaining
 * bytes from that parser. The constructor keeps the slice before those remaining bytes for
 * GetBytes and the To*Response conversions.
 */
#pragma warning disable CS0108

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Common.Extensions.System;
    using Common.Logging;

    /// <summary>
    /// AfsReadBleBisRecordsV1BaseResponse Data Implementation
    /// </summary>
    internal class AfsReadBleBisRecordsV1BaseResponse :
        IAfsReadBleBisRecordsV1BaseResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AfsReadBleBisRecordsV1BaseResponse" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw array of bytes to unpack.</param>
        /// <param name="remainingBytes">Bytes left after we pick out this response.</param>
        public AfsReadBleBisRecordsV1BaseResponse(ArraySegment<byte> rawBytes,
            out ArraySegment<byte> remainingBytes)
        {
            // FromBytes is called here only for its remainingBytes output and its length check;
            // its returned copy is discarded.
            FromBytes(rawBytes, out remainingBytes);
            // When bytes remain, _rawBytes ends where they begin. For example, input at offset 0
            // with remaining bytes starting at offset 12 keeps bytes 0-11. When nothing remains,
            // _rawBytes is the whole input.
            _rawBytes = remainingBytes.Count > 0
                ? new(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // ResponseBytes keeps the whole input, including any trailing bytes, so it can be
            // longer than what GetBytes returns.
            ResponseBytes = rawBytes;
            LengthRead = rawBytes.GetUInt24(0);
        }

        /// <summary>
        /// LengthRead property.
        /// </summary>
        public uint LengthRead { get; }

        /// <summary>
        /// ResponseBytes property.
        /// </summary>
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <inheritdoc />
        public IAfsReadBleBisRecordsV1BleBisRecordsV1Response ToBleBisRecordsV1Response()
        {
            // Bytes 3 to 6 are read below, so fewer than 7 bytes cannot match.
            if (_rawBytes.Count < 7)
            {
                return null;
            }

            var commandCode = _rawBytes.Array[_rawBytes.Offset + 3];
            byte fragmentOffset = _rawBytes.Array[_rawBytes.Offset + 4];
            byte moreFragmentsAvailable = _rawBytes.Array[_rawBytes.Offset + 5];
            byte responseCode = _rawBytes.Array[_rawBytes.Offset + 6];
            // Uses the same header test as FromBytes, applied to the kept slice.
            if (commandCode == 0x03 && fragmentOffset == 0x00 && moreFragmentsAvailable == 0x00 &&
                responseCode == 0x00)
            {
                return new AfsReadBleBisRecordsV1BleBisRecordsV1Response(
                    _rawBytes,
                    out var unused);
            }

            return null;
        }

        /// <inheritdoc />
        public IAfsReadBleBisRecordsV1EmptyResponse ToEmptyResponse()
        {
            // Any exception from the constructor is logged at debug level under the
            // PiccoloProtocol category and turned into a null result.
            try
            {
                return new AfsReadBleBisRecordsV1EmptyResponse(
                    _rawBytes,
                    out var unused);
            }
            catch (Exception)
            {
                Logger.Common().BindCategory("PiccoloProtocol").Debug(
                    "Could not convert from AfsReadBleBisRecordsV1BaseResponse to AfsReadBleBisRecordsV1EmptyResponse");
            }

            return null;
        }

        /// <summary>
        /// ToBytes ResponseBytes
        /// </summary>
        /// <returns><see cref="byte" /> serialized data.</returns>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            // Copies the bytes unchanged into a new list; no length prefix is added.
            var preRangeChecks = new List<byte>();
            preRangeChecks.AddRange(responseBytes);
            return preRangeChecks;
        }

        /// <summary>
        /// FromBytes ResponseBytes
        /// </summary>
        /// <returns><see cref="byte" /> serialized data.</returns>
        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            remainingBytes = default;
            var isBleBisRecordsV1 = false;
            int? minLength = null;
            if (bytes.Count >= 7)
            {
                var ln_commandCode = bytes.Array[bytes.Offset + 3];
                var ln_fragmentOffset =
                    bytes.Array[bytes.Offset + 4];
                var ln_moreFragmentsAvailable =
                    bytes.Array[bytes.Offset + 5];
                var ln_responseCode = bytes.Array[bytes.Offset + 6];
                isBleBisRecordsV1 = ln_commandCode == 0x03 && ln_fragmentOffset == 0x00 &&
                                    ln_moreFragmentsAvailable == 0x00 && ln_responseCode == 0x00;
                if (isBleBisRecordsV1)
                {
                    AfsReadBleBisRecordsV1BleBisRecordsV1Response.FromBytes(bytes, out remainingBytes);
                    minLength = 7;
                }
            }

            if (!isBleBisRecordsV1)
            {
                AfsReadBleBisRecordsV1EmptyResponse.FromBytes(bytes, out remainingBytes);
                minLength = 3;
            }

            // The first three bytes give the length of what follows them, which is why 3 is added
            // below.
            var lengthRead = bytes.GetUInt24(0);
            if (bytes.Count < lengthRead)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    "The aid returned insufficient data for AfsReadBleBisRecordsV1");
            }

            // The result covers the 3-byte length plus its payload, but never less than the chosen
            // parser's minimum. Example: lengthRead 4 for a records response gives max(7, 7) = 7
            // bytes, and lengthRead 0 for an empty response gives max(3, 3) = 3.
            return bytes.TakeRange(
                0,
                Math.Max(minLength.Value, (int)lengthRead + 3)).ToArray();
        }

        /// <see cref="object.ToString" />
        public override string ToString()
        {
            // ResponseBytes is printed as space-separated hex, preceded by its count in brackets.
            var sb = new StringBuilder("AfsReadBleBisRecordsV1BaseResponse(");
            sb.Append($"LengthRead: {LengthRead}");
            sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Get the bytes corresponding to this frame.
        /// </summary>
        /// <returns>The byte representation.</returns>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
#pragma warning restore CS0108
