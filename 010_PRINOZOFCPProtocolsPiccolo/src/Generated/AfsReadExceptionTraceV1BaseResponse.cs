/*
 * Reads the common header of an exception trace response: a big-endian 24-bit length in bytes 0-2,
 * then a major version in byte 3 and a minor version in byte 4. From that header it routes the
 * response to one of four version-specific response types. FromBytes lets the matching type's
 * FromBytes report where the response ends, validates the header, and returns the fields together
 * with the response bytes. Header and version failures come back as a default tuple and an empty
 * remainder instead of an exception. The constructor keeps only the consumed part of the input,
 * and the To* methods and ToString re-check the version pair on those bytes to build the matching
 * response object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Version pairs (major, minor) of (0,0), (1,0), (1,1) and (1,2) select NoTrace, TraceV1,
    /// TraceV1a and TraceV1b.
    /// </summary>
    internal class AfsReadExceptionTraceV1BaseResponse : IAfsReadExceptionTraceV1BaseResponse
    {
        // Backing store of the byte array that this class is based on.
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// remainingBytes is whatever FromBytes left after this response, so a caller can build the
        /// next response from it.
        /// </summary>
        public AfsReadExceptionTraceV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (uint lengthRead, byte versionMajor, byte versionMinor, IReadOnlyList<byte> responseBytes) = FromBytes(rawBytes,  out remainingBytes);

            // When bytes remain, the stored segment runs from the input's start to where the
            // remainder begins: an input at offset 0 with 20 bytes and a remainder at offset 13
            // keep 13 bytes. With no remainder the whole input is kept, and that also happens
            // after a failed decode.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, (int)(remainingBytes.Offset - rawBytes.Offset)) : rawBytes;

            LengthRead = lengthRead;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            ResponseBytes = responseBytes;
        }

        /// <summary>
        /// Length of response from aid, in bytes
        /// </summary>
        public uint LengthRead { get; }

        public byte VersionMajor { get; }

        public byte VersionMinor { get; }

        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Each To* method reads the version pair from the stored bytes and returns a new response
        /// only for its own pair, or null for fewer than 5 bytes or another pair. Because the four
        /// pairs differ, at most one of these methods returns non-null.
        /// </summary>
        public IAfsReadExceptionTraceV1NoTraceResponse ToNoTraceResponse()
        {
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            byte version_major = _rawBytes.Array[_rawBytes.Offset + (3 - 0)];
            byte version_minor = _rawBytes.Array[_rawBytes.Offset + (4 - 0)];
            if (version_minor == 0 && version_major == 0)
            {
                var result = new AfsReadExceptionTraceV1NoTraceResponse(_rawBytes, out var _);
                return result;
            }
            return null;
        }

        public IAfsReadExceptionTraceV1TraceV1Response ToTraceV1Response()
        {
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            byte version_major = _rawBytes.Array[_rawBytes.Offset + (3 - 0)];
            byte version_minor = _rawBytes.Array[_rawBytes.Offset + (4 - 0)];
            if (version_minor == 0 && version_major == 1)
            {
                var result = new AfsReadExceptionTraceV1TraceV1Response(_rawBytes, out var _);
                return result;
            }
            return null;
        }

        public IAfsReadExceptionTraceV1TraceV1aResponse ToTraceV1aResponse()
        {
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            byte version_major = _rawBytes.Array[_rawBytes.Offset + (3 - 0)];
            byte version_minor = _rawBytes.Array[_rawBytes.Offset + (4 - 0)];
            if (version_minor == 1 && version_major == 1)
            {
                var result = new AfsReadExceptionTraceV1TraceV1aResponse(_rawBytes, out var _);
                return result;
            }
            return null;
        }

        public IAfsReadExceptionTraceV1TraceV1bResponse ToTraceV1bResponse()
        {
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            byte version_major = _rawBytes.Array[_rawBytes.Offset + (3 - 0)];
            byte version_minor = _rawBytes.Array[_rawBytes.Offset + (4 - 0)];
            if (version_minor == 2 && version_major == 1)
            {
                var result = new AfsReadExceptionTraceV1TraceV1bResponse(_rawBytes, out var _);
                return result;
            }
            return null;
        }

        /// <summary>
        /// ResponseBytes starts at byte 0, so it already holds the length and version header and is
        /// written back unchanged.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes([NotNull] IReadOnlyList<byte> responseBytes)
        {
            var result = new List<byte>();

            result.AddRange(responseBytes);

            return result;
        }

        /// <summary>
        /// Process byte structure sent by AFS reader.  This will return a TraceAndVersion record if it can, or default values if it can't
        /// </summary>
        /// <param name="bytes">Data bytes to process</param>
        /// <param name="remainingBytes">As an out parameter, the remaining bytes that were not processed into the returned record</param>
        /// <returns>version_major, version_minor, responseBytes, and LengthRead</returns>
        public static (uint lengthRead, byte versionMajor, byte versionMinor, IReadOnlyList<byte> responseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // sizePeeled records whether a version-specific FromBytes has set remainingBytes; the
            // finally block computes a remainder itself only when none has.
            var sizePeeled = false;
            int? responseBytesCount = null;
            remainingBytes = new ArraySegment<byte>();
            try
            {
                try
                {
                    // The checks run in a fixed order, and setting sizePeeled stops the later ones
                    // after the first match. The matched type's decoded values are discarded and
                    // only its remainder is kept.
                    if (!sizePeeled && bytes.Count >= 5)
                    {
                        // Try peeling it to check for NoTraceResponse
                        var version_major = bytes.Array[bytes.Offset + (3 - 0)];
                        var version_minor = bytes.Array[bytes.Offset + (4 - 0)];
                        if (version_minor == 0 && version_major == 0)
                        {
                            AfsReadExceptionTraceV1NoTraceResponse.FromBytes(bytes, out remainingBytes);
                            sizePeeled = true;
                            responseBytesCount = 5;
                        }

                    }

                    if (!sizePeeled && bytes.Count >= 5)
                    {
                        // Try peeling it to check for TraceV1Response
                        var version_major = bytes.Array[bytes.Offset + (3 - 0)];
                        var version_minor = bytes.Array[bytes.Offset + (4 - 0)];
                        if (version_minor == 0 && version_major == 1)
                        {
                            AfsReadExceptionTraceV1TraceV1Response.FromBytes(bytes, out remainingBytes);
                            sizePeeled = true;
                            responseBytesCount = 5;
                        }

                    }

                    if (!sizePeeled && bytes.Count >= 5)
                    {
                        // Try peeling it to check for TraceV1aResponse
                        var version_major = bytes.Array[bytes.Offset + (3 - 0)];
                        var version_minor = bytes.Array[bytes.Offset + (4 - 0)];
                        if (version_minor == 1 && version_major == 1)
                        {
                            AfsReadExceptionTraceV1TraceV1aResponse.FromBytes(bytes, out remainingBytes);
                            sizePeeled = true;
                            responseBytesCount = 5;
                        }

                    }

                    if (!sizePeeled && bytes.Count >= 5)
                    {
                        // Try peeling it to check for TraceV1bResponse
                        var version_major = bytes.Array[bytes.Offset + (3 - 0)];
                        var version_minor = bytes.Array[bytes.Offset + (4 - 0)];
                        if (version_minor == 2 && version_major == 1)
                        {
                            AfsReadExceptionTraceV1TraceV1bResponse.FromBytes(bytes, out remainingBytes);
                            sizePeeled = true;
                            responseBytesCount = 5;
                        }

                    }
                    // The response spans lengthRead + 3 bytes from the start, counting the 3-byte
                    // length field itself: lengthRead 10 gives a 13-byte response.
                    var lengthRead = bytes.GetUInt24(0, isBigEndian: true);
                    if (bytes.Count < lengthRead)
                    {
                        throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for AfsReadExceptionTraceV1");
                    }
                    // Each version byte is checked on its own, so a pair such as major 0 with
                    // minor 1 passes both checks and fails only because no type matched it.
                    var version_major_result = bytes.Array[bytes.Offset + (3 - 0)];
                    if (version_major_result != 0 && version_major_result != 1)
                    {
                        throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
                    }
                    var version_minor_result = bytes.Array[bytes.Offset + (4 - 0)];
                    if (version_minor_result != 0 && version_minor_result != 1 && version_minor_result != 2)
                    {
                        throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
                    }
                    // When no version matched, responseBytesCount is null and the pair is reported
                    // as unexpected. The response is at least the 5 header
                    // bytes.
                    var response_bytes = bytes.TakeRange(0, Math.Max(responseBytesCount ?? throw new PiccoloProtocolCommandException("Unexpected version pair"), (int)lengthRead + 3)).ToArray();
                    // response_bytes is an array copy, so ResponseBytes does not follow later
                    // changes to the input array.
                    return (lengthRead, version_major_result, version_minor_result, response_bytes);

                }
                finally
                {
                    // Runs before either catch below, and if a catch then runs it replaces this
                    // remainder with an empty segment.
                    if (!sizePeeled)
                    {
                        remainingBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + (int)(bytes.GetUInt24(0 + 0, isBigEndian: true) + 3), bytes.Count - (int)(bytes.GetUInt24(0 + 0, isBigEndian: true) + 3));
                    }
                }
            }
            catch (PiccoloProtocolCommandException)
            {
                // Such failures yield lengthRead 0, both versions 0 and a null ResponseBytes, with
                // nothing remaining.
                remainingBytes = new ArraySegment<byte>();
                return default;
            }
            catch (ArgumentOutOfRangeException)
            {
                remainingBytes = new ArraySegment<byte>();
                return default;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder();

            // Delegates to the first response type whose version pair matches the stored bytes.
            // Only when none matches does it print the header fields and the response bytes in
            // hex.
            var noTraceResponse = ToNoTraceResponse();
            if (noTraceResponse != default)
            {
                return noTraceResponse.ToString();
            }

            var traceV1Response = ToTraceV1Response();
            if (traceV1Response != default)
            {
                return traceV1Response.ToString();
            }

            var traceV1AResponse = ToTraceV1aResponse();
            if (traceV1AResponse != default)
            {
                return traceV1AResponse.ToString();
            }

            var traceV1BResponse = ToTraceV1bResponse();
            if (traceV1BResponse != default)
            {
                return traceV1BResponse.ToString();
            }

            if (sb.Length == 0)
            {
                sb.Append("AfsReadExceptionTraceV1BaseResponse(");
                sb.Append($"LengthRead: {LengthRead}");
                sb.Append($", VersionMajor: {VersionMajor}");
                sb.Append($", VersionMinor: {VersionMinor}");
                sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the consumed segment chosen in the constructor, which shares the caller's
            // array.
            return _rawBytes;
        }
    }
}
