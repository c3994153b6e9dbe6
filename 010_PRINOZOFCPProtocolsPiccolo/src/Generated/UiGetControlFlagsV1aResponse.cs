/*
 * Decodes and encodes the reply to a control-flags request in a variant that adds
 * InhibitAdaptiveTuningAuto. In the first flag byte, InhibitUi is bit 0 and
 * InhibitAdaptiveTuningAuto is bit 1; in the second, ForceVolumeReset is bit 0 and
 * ForceUserControlDemo is bit 1. The constructor parses the segment with the static FromBytes,
 * copies the flags into read-only properties and keeps the consumed bytes for GetBytes and
 * ToString. Unlike the V1 reply, the flags here depend on the declared length byte rather than on
 * the segment size.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using static PiccoloProtocolExtensions;

    internal class UiGetControlFlagsV1aResponse : IUiGetControlFlagsV1aResponse
    {

        
        /// <summary>
        /// A slice of the input limited to this response's own bytes, so trailing data is neither
        /// shown by ToString nor returned by GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        
        public UiGetControlFlagsV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var result = FromBytes(rawBytes, out remainingBytes);
            // remainingBytes.Offset minus rawBytes.Offset is the number of bytes FromBytes
            // consumed; with no remainder the full input is kept as is.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.InhibitUi = result.inhibitUi;

            this.InhibitAdaptiveTuningAuto = result.inhibitAdaptiveTuningAuto;

            this.ForceVolumeReset = result.forceVolumeReset;

            this.ForceUserControlDemo = result.forceUserControlDemo;
        }

        public byte Length { get; }

        /// <summary>inhibitUi</summary>
        public bool InhibitUi { get; }

        /// <summary>inhibitAdaptiveTuningAuto</summary>
        public bool InhibitAdaptiveTuningAuto { get; }

        /// <summary>forceVolumeReset</summary>
        public bool ForceVolumeReset { get; }

        /// <summary>forceUserControlDemo</summary>
        public bool ForceUserControlDemo { get; }

        public static IReadOnlyList<byte> ToBytes(bool inhibitUi, bool inhibitAdaptiveTuningAuto, bool forceVolumeReset, bool forceUserControlDemo)
        {
            var result = new List<byte>();
            // The first byte is the payload length, fixed at 2 for the two flag bytes written
            // below.
            var aid = (byte)2;
            result.Add(aid);
            var encoded0 = (byte)0;
            if (inhibitUi)
            {
                encoded0 |= 1 << 0;
            }
            if (inhibitAdaptiveTuningAuto)
            {
                encoded0 |= 1 << 1;
            }
            result.Add(encoded0);
            var encoded1 = (byte)0;
            if (forceVolumeReset)
            {
                encoded1 |= 1 << 0;
            }
            if (forceUserControlDemo)
            {
                encoded1 |= 1 << 1;
            }
            // With all four flags set the output is [2, 0x03, 0x03].
            result.Add(encoded1);

            if (result.Count < 1)
            {
                result.AddRange(new byte[1 - result.Count]);
            }

            return result;
        }

        public static (byte length, bool inhibitUi, bool inhibitAdaptiveTuningAuto, bool forceVolumeReset, bool forceUserControlDemo) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetControlFlagsV1a");
            }

            var length = bytes.Array[bytes.Offset];

            // This check ensures that length + 1 bytes are present, which keeps the flag-byte
            // reads below within the segment.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetControlFlagsV1a");
            }

            // A flag whose byte is not in the declared payload decodes as false instead of throwing, so a
            // short reply of [0] gives all flags false.
            var inhibitUi = length >= 1 ? (bytes.Array[bytes.Offset + 1] & (1U << 0)) != 0 : false;

            // Uses the same byte as InhibitUi: [1, 0x02] gives InhibitUi false and
            // InhibitAdaptiveTuningAuto true, while the second-byte flags stay false because
            // length is 1.
            var inhibitAdaptiveTuningAuto = length >= 1 ? (bytes.Array[bytes.Offset + 1] & (1U << 1)) != 0 : false;

            var forceVolumeReset = length >= 2 ? (bytes.Array[bytes.Offset + 2] & (1U << 0)) != 0 : false;

            var forceUserControlDemo = length >= 2 ? (bytes.Array[bytes.Offset + 2] & (1U << 1)) != 0 : false;

            // Bytes past the declared payload are handed back for further parsing; [1, 0x03, 0x7F]
            // leaves [0x7F].
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : EmptyByteArray;

            return (length: length, inhibitUi: inhibitUi, inhibitAdaptiveTuningAuto: inhibitAdaptiveTuningAuto, forceVolumeReset: forceVolumeReset, forceUserControlDemo: forceUserControlDemo);
        }

        public override string ToString()
        {
            var result = new StringBuilder("UiGetControlFlagsV1aResponse(");

            result.Append($"Length: {Length}");
            result.Append($", InhibitUi: {InhibitUi}");
            result.Append($", InhibitAdaptiveTuningAuto: {InhibitAdaptiveTuningAuto}");
            result.Append($", ForceVolumeReset: {ForceVolumeReset}");
            result.Append($", ForceUserControlDemo: {ForceUserControlDemo}");

            result.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");

            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }

    }
}
