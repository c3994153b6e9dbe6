/*
 * Holds the decoded reply to the control-flags request: one length byte followed by flag bytes.
 * Bit 0 of the first flag byte is InhibitUi, and bits 0 and 1 of the second are ForceVolumeReset
 * and ForceUserControlDemo. The constructor runs the static FromBytes on the reply, stores the
 * flags, and keeps a slice of the input as _rawBytes for GetBytes and ToString. ToBytes is the
 * encoding side and produces bytes that FromBytes reads back to the same flags.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using static PiccoloProtocolExtensions;

    internal class UiGetControlFlagsV1Response : IUiGetControlFlagsV1Response
    {

        
        /// <summary>
        /// Covers only the bytes this response consumed, not any trailing data left for later
        /// parsing.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        
        public UiGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var result = FromBytes(rawBytes, out remainingBytes);
            // When bytes remain, the offset gap gives the consumed count: rawBytes at offset 0
            // with the remainder at offset 3 yields a 3-byte slice; otherwise the whole input is
            // kept.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.InhibitUi = result.inhibitUi;

            this.ForceVolumeReset = result.forceVolumeReset;

            this.ForceUserControlDemo = result.forceUserControlDemo;
        }

        public byte Length { get; }

        /// <summary>inhibitUi</summary>
        public bool InhibitUi { get; }

        /// <summary>forceVolumeReset</summary>
        public bool ForceVolumeReset { get; }

        /// <summary>forceUserControlDemo</summary>
        public bool ForceUserControlDemo { get; }

        public static IReadOnlyList<byte> ToBytes(bool inhibitUi, bool forceVolumeReset, bool forceUserControlDemo)
        {
            var result = new List<byte>();
            // The leading byte 2 is the length of the two flag bytes that follow, which FromBytes
            // reads back as the payload size.
            var aid = (byte)2;
            result.Add(aid);
            var encoded0 = (byte)0;
            if (inhibitUi)
            {
                encoded0 |= 1 << 0;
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
            // With inhibitUi true, forceVolumeReset false and forceUserControlDemo true the output
            // is [2, 0x01, 0x02].
            result.Add(encoded1);

            if (result.Count < 1)
            {
                result.AddRange(new byte[1 - result.Count]);
            }

            return result;
        }

        public static (byte length, bool inhibitUi, bool forceVolumeReset, bool forceUserControlDemo) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetControlFlagsV1");
            }

            var length = bytes.Array[bytes.Offset];

            // The declared length must fit in the segment; [2, 0x01] fails here because three
            // bytes are needed.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetControlFlagsV1");
            }

            // Each flag is read only when the segment is long enough to hold its byte; otherwise
            // it decodes as false.
            var inhibitUi = bytes.Count >= 2 ? (bytes.Array[bytes.Offset + 1] & (1U << 0)) != 0 : false;

            var forceVolumeReset = bytes.Count >= 3 ? (bytes.Array[bytes.Offset + 2] & (1U << 0)) != 0 : false;

            var forceUserControlDemo = bytes.Count >= 3 ? (bytes.Array[bytes.Offset + 2] & (1U << 1)) != 0 : false;

            // At least one byte is always skipped, so a zero length still consumes the length
            // byte; [2, 0x01, 0x03, 0xAA] leaves [0xAA].
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : EmptyByteArray;

            return (length: length, inhibitUi: inhibitUi, forceVolumeReset: forceVolumeReset, forceUserControlDemo: forceUserControlDemo);
        }

        public override string ToString()
        {
            var result = new StringBuilder("UiGetControlFlagsV1Response(");

            result.Append($"Length: {Length}");
            result.Append($", InhibitUi: {InhibitUi}");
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
