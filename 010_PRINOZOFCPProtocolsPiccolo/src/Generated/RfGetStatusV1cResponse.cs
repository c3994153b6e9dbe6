using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Extends the base response and holds the results of a RfGetStatusV1c execution, i.e. "RF Get Status (V1c)"
    /// This response will be returned by IPiccoloRfCommands.RfGetStatusV1cAsync.
    /// A parameter block has been added, and the order should match the order as expected by the Command Processor to parse.
    ///     Length: is a single byte, and for type BIT representations valid range will be 01-08 (up to 64) bits
    ///     Ready: 1 bit
    ///     ActiveImageType: 1 bit [Description: Indicates the radio is running an image built with special debug switches]
    ///     HighSpeedMode: 1 bit
    ///     BondableMode: 1 bit
    ///     BleE2eConnected: 1 bit
    ///     RadioDebugImage: 1 bit
    /// </summary>
    internal class RfGetStatusV1cResponse : IRfGetStatusV1cResponse {
        /// <summary>
        /// Holds only the bytes this response consumed, not anything after them.
        /// </summary>
        private readonly ArraySegment<byte>
        _rawBytes;

        /// <summary>
        /// Construct a response and populate the individual fields
        /// </summary>
        /// <param name="rawBytes">The entire set of  bytes that make up the AID field of the response.</param>
        /// <param name="remainingBytes">This will be set to any unprocessed bytes outside the bytes processed as AID</param>
        /// <example>RfGetStatusV1cResponse rfGetStatusV1cResponse = command.GetStatusAsync();</example>
        public RfGetStatusV1cResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            // Parsing runs first because the raw slice depends on where the remaining bytes begin.
            var parsedResponse = FromBytes(rawBytes, out remainingBytes);

            // When trailing bytes exist, the slice ends where they start, for example input 01 3F
            // AA with remaining AA keeps 01 3F.
            _rawBytes = remainingBytes.Count <= 0
                            ? rawBytes
                            : new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);

            // Length is the byte the device sent, not a value checked against 1.
            Length = parsedResponse.Length;
            Ready = parsedResponse.Ready;
            ActiveImageType = parsedResponse.ActiveImageType;
            HighSpeedMode = parsedResponse.HighSpeedMode;
            BondableMode = parsedResponse.BondableMode;
            BleE2eConnected = parsedResponse.BleE2eConnected;
            RadioDebugImage = parsedResponse.RadioDebugImage;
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
        ///  This returns BondableMode, which is a fixed 1 bit wide for this response
        /// </summary>
        public bool BondableMode { get; }

        /// <summary>
        ///  This returns BleE2eConnected, which is a fixed 1 bit wide for this response
        /// </summary>
        public bool BleE2eConnected { get; }

        /// <summary>
        ///  This returns RadioDebugImage, which is a fixed 1 bit wide for this response
        /// </summary>
        public bool RadioDebugImage { get; }

        /// <summary>
        /// Method to convert Piccolo type arguments into a byte list.
        /// </summary>
        /// <param name="ready">Bit.</param>
        /// <param name="activeImageType">Bit.</param>
        /// <param name="highSpeedMode">Bit.</param>
        /// <param name="bondableMode">Bit.</param>
        /// <param name="bleE2eConnected">Bit.</param>
        /// <param name="radioDebugImage">Bit.</param>
        /// <returns>Bytes that represent the passed in values</returns>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode, bool bleE2eConnected, bool radioDebugImage) {
            // Prime each of the blocks that may be added as payload with a size reserving space for them
            // Overall FixedWidthField
            var bytes = new List<byte>();

            // Always writes a length of 1 because all six flags fit in one byte.
            var length = 1;
            bytes.Add((byte)length);

            // Add the FixedWidthField
            byte fixedWidthField = 0;
            if (ready) {
                // The bit layout here must match the masks in FromBytes, from bit 0 (Ready) up to
                // bit 5 (RadioDebugImage).
                fixedWidthField |= 0x01;
            }

            if (activeImageType) {
                fixedWidthField |= 0x02;
            }

            if (highSpeedMode) {
                fixedWidthField |= 0x04;
            }

            if (bondableMode) {
                fixedWidthField |= 0x08;
            }

            if (bleE2eConnected) {
                fixedWidthField |= 0x10;
            }

            if (radioDebugImage) {
                // With every flag set the byte is 0x3F; bits 6 and 7 stay clear.
                fixedWidthField |= 0x20;
            }

            // The output is always two bytes, for example ready and bondable only gives 01 09.
            bytes.Add(fixedWidthField);

            // This pad never runs because the list already has two bytes.
            if (bytes.Count < 1) {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data packaged with an extended command response into the values contained by RfGetStatusV1cResponse
        /// </summary>
        /// <param name="bytes">Minimum number of bytes required for calling FromBytes is 1</param>
        /// <returns>Tuple containing bytes that represent the response</returns>
        public static (byte Length, bool Ready, bool ActiveImageType, bool HighSpeedMode, bool BondableMode, bool BleE2eConnected, bool RadioDebugImage) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // It would be possible to process these out of the order provided, but for now
            // dure to a lack of vendor feedback going exactly in the order provided as they process them

            if (bytes.Count < 1) {
                // An empty segment is rejected because even the length byte is missing.
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetStatusV1c");
            }

            // Next the length field.
            var length = bytes.Array![bytes.Offset];

            // Check that the data we received is at least what the length of the aid claims it is
            if (bytes.Count < length + 1) {
                // The length byte counts the bytes after itself, so length 1 needs at least two
                // bytes in total.
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetStatusV1c");
            }

            // The overall fixedWidthField - start with the fields
            var ready = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x01) != 0));
            // Every flag reads false when only the length byte is present, as happens with a
            // length of 0.
            var activeImageType = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x02) != 0));
            var highSpeedMode = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x04) != 0));
            var bondableMode = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x08) != 0));
            var bleE2eConnected = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x10) != 0));
            // Only the first flag byte is read; any further bytes inside the declared length are
            // skipped but not decoded.
            var radioDebugImage = ((bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0x20) != 0));

            // Skips the length byte plus length bytes, for example length 1 over 01 3F AA leaves
            // AA; Math.Max keeps at least the length byte consumed.
            remainingBytes = bytes.Count <= Math.Max(1, length + 1) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(Math.Max(1, length + 1));
            return (length, ready, activeImageType, highSpeedMode, bondableMode, bleE2eConnected, radioDebugImage);
        }

        /// <summary>
        /// Outputs a printable representation of the RfGetStatusV1cResponse values
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder("RfGetStatusV1cResponse(");
            sb.Append($"Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ActiveImageType: {ActiveImageType}");
            sb.Append($", HighSpeedMode: {HighSpeedMode}");
            sb.Append($", BondableMode: {BondableMode}");
            sb.Append($", BleE2eConnected: {BleE2eConnected}");
            sb.Append($", RadioDebugImage: {RadioDebugImage}");
            // Prints only the consumed bytes, so any trailing data is absent from the log.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Converts the current response to its raw byte array representation
        /// </summary>
        /// <returns>IReadOnlyList&lt;byte&gt; with the converted bytes</returns>
        public IReadOnlyList<byte> GetBytes() {
            // Returns a view over the caller's array, so later changes to that array show up here.
            return _rawBytes;
        }
    }
}
