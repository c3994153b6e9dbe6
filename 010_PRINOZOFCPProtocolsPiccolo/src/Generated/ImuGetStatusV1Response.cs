/*
 * Decodes and encodes a two-byte status reply: a length byte followed by a flag byte. In the flag
 * byte, bit 0 reports overall readiness and bit 1 reports streaming readiness. The constructor
 * calls FromBytes, records the consumed bytes for GetBytes and ToString, and returns any trailing
 * bytes through remainingBytes. ToBytes writes the same two-byte form with the length fixed at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// ImuGetStatusV1
    /// </summary>
    internal class ImuGetStatusV1Response : IImuGetStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        public ImuGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // Keeps only the consumed prefix when bytes trail the reply; the prefix length is the
            // distance from the input's offset to the remainder's offset.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Ready = tuple.Item2;
            StreamReady = tuple.Item3;
        }

        ///<summary>
        /// Length: The total length of the response message in bytes.
        ///</summary>
        public byte Length { get; }

        ///<summary>
        /// Ready: Indicates high level IMU management module readiness.
        ///</summary>
        public bool Ready { get; }

        ///<summary>
        /// StreamReady: Indicates IMU streaming sub-module readiness. This bit MUST be considered only when Ready bit is set to a logic 1 (one).
        ///</summary>
        public bool StreamReady { get; }

        /// <summary>
        /// With both flags set the result is [0x01, 0x03]; with only ready set it is [0x01, 0x01].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool streamReady)
        {
            var result = new List<byte>();
            byte length = 1;
            result.Add(length);
            byte byte1 = 0;
            if (ready)
                byte1 |= (1);
            if (streamReady)
                byte1 |= (2);
            result.Add(byte1);
            if (result.Count < 1)
                result.AddRange(new byte[1 - result.Count]);
            return result;
        }
        public static ValueTuple<byte, bool, bool> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the length byte is required up front, unlike the three-byte minimum of the
            // sleep-monitoring reply.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for ImuGetStatusV1");
            var length = bytes.Array[bytes.Offset + 0];
            
            // Length 1 needs two bytes. Length 0 passes with a single byte, and then both flags
            // read as false because of the Count >= 2 guards below.
            if (bytes.Count < (length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for ImuGetStatusV1");
            bool ready = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & (1)) != 0);
            // StreamReady is decoded even when Ready is clear; applying the rule in its summary is
            // up to the caller.
            bool streamReady = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & (2)) != 0);
            // Consumes the larger of 1 and length+1 bytes. With length 1 and 5 input bytes, the
            // last 3 are handed back.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, streamReady);
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder("ImuGetStatusV1Response(");
            builder.Append($"Length: {Length}");
            builder.Append($", Ready: {Ready}");
            builder.Append($", StreamReady: {StreamReady}");
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }
    }
}
