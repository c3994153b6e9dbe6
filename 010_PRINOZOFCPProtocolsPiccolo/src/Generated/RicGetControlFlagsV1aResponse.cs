using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This command should not be used for new designs.  It is highly deprecated.
    /// Response to RicGetControlFlagsV1aCommand.
    /// </summary>
    internal class RicGetControlFlagsV1aResponse : IRicGetControlFlagsV1aResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constructs RicGetControlFlagsV1aResponse.
        /// </summary>
        /// <param name="rawBytes">Bytes received from device.</param>
        /// <param name="remainingBytes">Bytes not used while constructing RicGetControlFlagsV1aResponse.</param>
		public RicGetControlFlagsV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var fieldLength, var fieldInhibitKeywordCheck, var fieldForcePolling) = FromBytes(rawBytes, out remainingBytes);

            // The slice is taken within the same underlying array, so the stored bytes share
            // storage with the input segment rather than copying.
            _rawBytes = (remainingBytes.Count > 0) ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = fieldLength;
            InhibitKeywordCheck = fieldInhibitKeywordCheck;
            ForcePolling = fieldForcePolling;

        }

        public byte Length { get; }

        /// <summary>
        /// Inhibits Keyword Check
        /// </summary>
        public bool InhibitKeywordCheck { get; }

        /// <summary>
        /// Force to run GonRelease task.
        /// </summary>
        public bool ForcePolling { get; }

        /// <summary>
        /// Encode RicGetControlFlagsV1aResponse to byte array.
        /// </summary>
        /// <param name="inhibitKeywordCheck">Inhibits Keyword Check .</param>
        /// <param name="forcePolling">Force to run GonRelease task. .</param>
        /// <returns>Encoded RicGetControlFlagsV1aResponse</returns>
        public static IReadOnlyList<byte> ToBytes(bool inhibitKeywordCheck, bool forcePolling)
        {
            var result = new List<byte>(); // Create response buffer

            // length
            byte length = 0x02;

            // length
            result.Add(length);

            // settings
            // Is optional
            var settings = (byte)0x00;
            if(inhibitKeywordCheck)
            {
                settings |= (byte)0x02;
            }
            result.Add(settings);

            // forcePolling
            // Is optional
            settings = (byte)0x00;
            if(forcePolling)
            {
                settings |= (byte)0x01;
            }
            result.Add(settings);

            // This never triggers because three bytes are always added before it. It pads to the
            // 1-byte minimum the decoder requires.
            if (result.Count < 1)
            {
                result.AddRange(new byte[1 - result.Count]);
            }

            return result;
        }

        /// <summary>
        /// Decode the RicGetControlFlagsV1aResponse from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RicGetControlFlagsV1aResponse</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this response.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static (byte length, bool inhibitKeywordCheck, bool forcePolling) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            const int settingsIndex = 0;

            // length
            const int settingsLengthIndex = settingsIndex;

            // The length byte at index 0 is required. An empty response throws.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RicGetControlFlagsV1a");
            }

            // length
            var length = bytes.Array[bytes.Offset + (settingsLengthIndex)];

            // The response must hold at least the declared length plus the length byte itself. For
            // example, length 2 needs 3 bytes.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RicGetControlFlagsV1a");
            }

            //inhibitKeywordCheck
            const int settingsInhibitKeywordCheckIndex = settingsIndex + 1;
            const byte settingsInhibitKeywordCheckMask = (byte)0x02;

            //inhibitKeywordCheck
            var inhibitKeywordCheck = (bytes.Count >= settingsInhibitKeywordCheckIndex + 1) && ((bytes.Array[bytes.Offset + (settingsInhibitKeywordCheckIndex)] & settingsInhibitKeywordCheckMask) != 0);

            // forcePolling
            const int settingsForcePollingIndex = settingsIndex + 2;
            const byte settingsForcePollingMask = (byte)0x01;

            // forcePolling
            var forcePolling = (bytes.Count >= settingsForcePollingIndex + 1) && ((bytes.Array[bytes.Offset + (settingsForcePollingIndex)] & settingsForcePollingMask) != 0);

            // At least the length byte is consumed, even when length is 0. Beyond that, the
            // declared length decides where the remainder starts.
            remainingBytes = bytes.Count > Math.Max(settingsIndex + 1, length + 1) ? bytes.Skip(Math.Max(settingsIndex + 1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibitKeywordCheck, forcePolling);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("RicGetControlFlagsV1aResponse(");

            stringBuilder.Append($"Length: {Length}");
            stringBuilder.Append($", InhibitKeywordCheck: {InhibitKeywordCheck}");
            stringBuilder.Append($", ForcePolling: {ForcePolling}");
			stringBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => (IReadOnlyList<byte>)_rawBytes;
    }
}
