using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Extends the base response and holds the results of a RfGetStatusV1 execution, i.e. "RF Get Status (V1)"
    /// This response will be returned by IPiccoloRfCommands.RfGetStatusV1Async.
    /// A parameter block has been added, and the order should match the order as expected by the Command Processor to parse.
    ///     Length: is a single byte, and for type BIT representations valid range will be 01-08 (up to 64) bits
    ///     Ready: 1 bit
    ///     ActiveImageType: 1 bit [Description: Indicates the radio is running an image built with special debug switches]
    ///     HighSpeedMode: 1 bit
    /// </summary>
    internal class RfGetStatusV1Response : IRfGetStatusV1Response {
        /// <summary>
        /// Holds only the consumed part of the input, not the trailing bytes.
        /// </summary>
        private readonly ArraySegment<byte>
        _rawBytes;

        /// <summary>
        /// Construct a response and populate the individual fields
        /// </summary>
        /// <param name="rawBytes">The entire set of  bytes that make up the AID field of the response.</param>
        /// <param name="remainingBytes">This will be set to any unprocessed bytes outside the bytes processed as AID</param>
        /// <example>RfGetStatusV1Response rfGetStatusV1Response = command.GetStatusAsync();</example>
        public RfGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            // Parses first because the raw slice is cut at the start of the remaining bytes.
            var parsedResponse = FromBytes(rawBytes, out remainingBytes);

            // With trailing data the slice ends at remainingBytes.Offset, for example 01 07 55
            // with remaining 55 keeps 01 07.
            _rawBytes = remainingBytes.Count <= 0
                            ? rawBytes
                            : new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);

            // The received length byte is kept as sent, even if it is not 1.
            Length = parsedResponse.Length;
            Ready = parsedResponse.Ready;
            ActiveImageType = parsedResponse.ActiveImageType;
            HighSpeedMode = parsedResponse.HighSpeedMode;
        }

        /// <summary>
        ///  This returns Length, which is a fixed 1 bytes wide for this response
        /// </summary>
        public byte Length { get; }

        /// <summary>
        ///  This returns Ready, which is a fixed 1 bit wide for this response
        /// </summary>
        public bool Ready { get; }

        /// <summary>
        ///  This returns ActiveImageType, which is a fixed 1 bit wide for this response.
        /// Description for ActiveImageType: Indicates the radio is running an image built with special debug switches
        /// </summary>
        public bool ActiveImageType { get; }

        /// <summary>
        ///  This returns HighSpeedMode, which is a fixed 1 bit wide for this response
        /// </summary>
        public bool HighSpeedMode { get; }

        /// <summary>
        /// Method to convert Piccolo type arguments into a byte list.
        /// </summary>
        /// <param name="ready">Bit.</param>
        /// <param name="activeImageType">Bit.</param>
        /// <param name="highSpeedMode">Bit.</param>
        /// <returns>Bytes that represent the passed in values</returns>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode) {
            // Prime each of the blocks that may be added as payload with a size reserving space for them
            // Overall FixedWidthField
            var bytes = new List<byte>();

            // A single flag byte follows, so the length is always 1.
            var length = 1;
            bytes.Add((byte)length);

            // Add the FixedWidthField
            byte fixedWidthField = 0;
            if (ready) {
                // Masks 0x01, 0x02 and 0x04 must agree with FromBytes.
                fixedWidthField |= 0x01;
            }

            if (activeImageType) {
                fixedWidthField |= 0x02;
            }

            if (highSpeedMode) {
                fixedWidthField |= 0x04;
            }

            // The output is always two bytes, for example all three flags set gives 01 07.
            bytes.Add(fixedWidthField);

            // Never true here because the list already holds two bytes.
            if (bytes.Count < 1) {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data packaged with an extended command response into the values contained by RfGetStatusV1Response
        /// </summary>
        /// <param name="bytes">Minimum number of bytes required for calling FromBytes is 1</param>
        /// <returns>Tuple containing bytes that represent the response</returns>
        public static (byte Length, bool Ready, bool ActiveImageType, bool HighSpeedMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // It would be possible to process these out of the order provided, but for now
            // dure to a lack of vendor feedback going exactly in the order provided as they process them

            if (bytes.Count < 1) {
                // At least the length byte is required.
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetStatusV1");
            }

            // Next the length field.
            var length = bytes.Array![bytes.Offset];

            // Check that the data we received is at least what the length of the aid claims it is
            if (bytes.Count < length + 1) {
                // The declared length excludes the length byte itself, so length 1 requires two
                // bytes.
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetStatusV1");
            }

            // The overall fixedWidthField - start with the fields
            var ready = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x01) != 0));
            var activeImageType = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x02) != 0));
            // Flags default to false when only the length byte arrived; higher bits are ignored.
            var highSpeedMode = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x04) != 0));

            // Skips length+1 bytes, for example length 1 over 01 07 55 leaves 55.
            remainingBytes = bytes.Count <= Math.Max(1, length + 1) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(Math.Max(1, length + 1));
            return (length, ready, activeImageType, highSpeedMode);
        }

        /// <summary>
        /// Outputs a printable representation of the RfGetStatusV1Response values
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder("RfGetStatusV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ActiveImageType: {ActiveImageType}");
            sb.Append($", HighSpeedMode: {HighSpeedMode}");
            // Shows the consumed bytes only.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Converts the current response to its raw byte array representation
        /// </summary>
        /// <returns>IReadOnlyList&lt;byte&gt; with the converted bytes</returns>
        public IReadOnlyList<byte> GetBytes() {
            // Returns a view over the shared input array rather than a new array.
            return _rawBytes;
        }
    }
}
