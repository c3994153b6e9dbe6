/*
 * Decodes a response that is either a bond-keys payload or an empty reply, and picks between them
 * by two discriminator bytes. FromBytes checks bytes 3 and 4 and lets the matching subtype's
 * FromBytes validate the input and find the remainder. It then checks the 24-bit length at offset
 * 0 against the buffer and returns the message bytes as a new array. The constructor stores that
 * array and a slice of the input that ends where the remainder begins. ToBleBondKeysV1Response and
 * ToEmptyResponse build a typed view from that slice and return null when it does not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBleBondKeysV1BaseResponse : IAfsReadBleBondKeysV1BaseResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadBleBondKeysV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var responseBytes = FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // ResponseBytes holds the parsed message, while _rawBytes may be cut short at the
            // remainder.
            ResponseBytes = responseBytes;
            LengthRead = rawBytes.GetUInt24(0);
        }

        #region Constructing

        public uint LengthRead { get; }

        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// At least 5 bytes are needed to read both discriminators; a shorter slice or any other
        /// pair of values yields null rather than an exception.
        /// </summary>
        public IAfsReadBleBondKeysV1BleBondKeysV1Response ToBleBondKeysV1Response()
        {
            // Check that this array segment has enough bytes for this any its subtypes (considering the biggest)
            if (_rawBytes.Count < 5)
            {
                return null;
            }

            // Check that the field's length is at least the field's minimum length
            if (_rawBytes.Count < 5)
            {
                throw new ArgumentOutOfRangeException(nameof(_rawBytes),
                    $"Data contains less than the minimum number of bytes for AfsReadBleBondKeysV1");
            }
            // Try to distinguish the value of field TNotification before complete decoding
            var r1TempTNotificationLinked = _rawBytes.Array[_rawBytes.Offset + 3];

            // Try to distinguish the value of field BisRecord before complete decoding
            var r1TempBisRecordLinked = _rawBytes.Array[_rawBytes.Offset + 4];

            // This choice should be matched
            if (r1TempTNotificationLinked == 1 && r1TempBisRecordLinked == 0)
            {
                // The remainder is discarded because _rawBytes was already cut to this message.
                return new AfsReadBleBondKeysV1BleBondKeysV1Response(_rawBytes, out _);
            }

            return null;
        }

        public IAfsReadBleBondKeysV1EmptyResponse ToEmptyResponse()
        {
            try
            {
                // Any parse failure, such as fewer than three bytes, is logged at debug level and
                // turned into null.
                return new AfsReadBleBondKeysV1EmptyResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger)Logger.Common()).BindCategory("PiccoloProtocol").Debug(
                    $"Could not convert from {nameof(AfsReadBleBondKeysV1BaseResponse)} to {nameof(AfsReadBleBondKeysV1EmptyResponse)}");
                return null;
            }
        }

        /// <summary>
        /// Copies the already encoded message bytes unchanged; no header is added here.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var data = new List<byte>();

            data.AddRange(responseBytes);
            return data;
        }

        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Assigned up front so the out parameter is set on every path; whichever branch runs
            // below overwrites it.
            remainingBytes = default;
            var matchedChoice = false;
            int? responseBytesLength = default;

            if (bytes.Count >= 5)
            {
                var r1TempTNotificationLinked = bytes.Array[bytes.Offset + 3];
                var r1TempBisRecordLinked = bytes.Array[bytes.Offset + 4];
                // Byte 3 equal to 1 and byte 4 equal to 0 selects the bond-keys form, counted here
                // as at least 5 bytes. Anything else, including input under 5 bytes, falls back to
                // the 3-byte empty form.
                if (r1TempTNotificationLinked == 1 && r1TempBisRecordLinked == 0)
                {
                    AfsReadBleBondKeysV1BleBondKeysV1Response.FromBytes(bytes, out remainingBytes);
                    matchedChoice = true;
                    responseBytesLength = 5;
                }
            }

            if (!matchedChoice)
            {
                AfsReadBleBondKeysV1EmptyResponse.FromBytes(bytes, out remainingBytes);
                responseBytesLength = 3;
            }
            // The length plus the 3-byte header is checked against the whole buffer.
            var lengthRead = bytes.GetUInt24(0);

            // A buffer shorter than the stated length plus the header is rejected; for example,
            // LengthRead 72 needs at least 75 bytes.
            if (bytes.Count < lengthRead + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for AfsReadBleBondKeysV1");
            }

            // Takes the larger of the chosen form's minimum and header plus length. An empty reply
            // with LengthRead 2 gives max(3, 5) = 5 bytes; a bond-keys reply with LengthRead 72
            // gives max(5, 75) = 75.
            var options = bytes.TakeRange(0, Math.Max(responseBytesLength.Value, (int)lengthRead + 3));
            return options.ToArray();
        }
        #endregion

        #region Utils

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            // Prints the parsed array in ResponseBytes, not the _rawBytes slice that GetBytes
            // returns.
            var stringBuilder = new StringBuilder(nameof(AfsReadBleBondKeysV1BaseResponse) + "(");

            // Primitive fields
            stringBuilder.Append($"LengthRead: {LengthRead}");

            // Collection fields
            stringBuilder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");

            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }

        #endregion

        #region IAfsReadBleBondKeysV1BaseResponse implementation
        /// <inheritdoc cref="IAfsReadBleBondKeysV1BaseResponse"/> 
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
        #endregion
    }
}
