/*
 * Parses and builds a three-byte message whose only field is a 24-bit length, and works out where
 * the next message in the buffer starts. The constructor first runs FromBytes, which checks the
 * minimum size and skips the header plus the stated length. It then keeps in _rawBytes only the
 * bytes before that remainder, so GetBytes and ToString cover this message alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBleBisRecordsV1EmptyResponse : IAfsReadBleBisRecordsV1EmptyResponse
    {
        /// <summary>
        /// Size of the length header by itself; FromBytes rejects anything shorter.
        /// </summary>
        public const int MinLengthInBytes = 3;

        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadBleBisRecordsV1EmptyResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            FromBytes(rawBytes, out remainingBytes);
            LengthRead = rawBytes.GetUInt24(0);

            // The end is taken from the remainder's offset in the same array. With a 10-byte input
            // and LengthRead 2 the remainder starts 5 bytes in, so _rawBytes spans bytes 0 to 4.
            // With no remainder the whole input is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
        }

        #region Constructing

        public uint LengthRead { get; }

        public static IReadOnlyList<byte> ToBytes()
        {
            var data = new List<byte>();

            // The length field is fixed at 2 and written into three bytes by ToBigEndianBytes,
            // then zero-padded if that gave fewer than three.
            var lengthRead = 2U;
            data.AddRange(lengthRead.ToBigEndianBytes(3));
            // If the response does not provide enough length then pad it

            if (data.Count < 3)
            {
                data.AddRange(new byte[3 - data.Count]);
            }

            return data;
        }

        /// <summary>
        /// Validates the input and reports what follows this message. It consumes the 3-byte header
        /// plus LengthRead bytes, so a 10-byte input with length 2 leaves 5 bytes, while input of 5
        /// bytes or fewer leaves the shared empty array.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < MinLengthInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    $"Data contains less than the minimum number of bytes for AfsReadBleBisRecordsV1");
            }
            // Start decoding struct fields

            var lengthRead = bytes.GetUInt24(0);

            // Extract remaining buffer if enough bytes were read
            remainingBytes = bytes.Count > (int)Math.Max(MinLengthInBytes, lengthRead + MinLengthInBytes)
                ? bytes.Skip((int)Math.Max(MinLengthInBytes, lengthRead + MinLengthInBytes))
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion

        #region Utils

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadBleBisRecordsV1EmptyResponse(");

            // Primitive fields
            stringBuilder.Append($"LengthRead: {LengthRead}");

            // Collection fields
            stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }

        #endregion

        #region IAfsReadBleBisRecordsV1EmptyResponse implementation
        /// <inheritdoc cref="IAfsReadBleBisRecordsV1EmptyResponse"/> 
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
        #endregion
    }
}
