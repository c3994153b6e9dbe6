/*
 * Parses the device's reply to the control-flags request: a length byte followed by flag bytes.
 * Bits 0x02 and 0x04 of the first flag byte and bit 0x01 of the second give the three flags, the
 * same masks the controls-changed notification uses. The constructor runs FromBytes, keeps the
 * bytes that belong to this reply for GetBytes and ToString, and returns any trailing bytes
 * through remainingBytes. ToBytes writes the same layout in reverse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("ReSharper", "RedundantUnnamedMemberInTupleCreation", Justification = "Reviewed. Suppression is OK here.")]
    internal class ImuGetControlFlagsV1Response : IImuGetControlFlagsV1Response
    {
        /// <summary>
        /// Holds only this reply's bytes, excluding anything past its declared length.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public ImuGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, inhibitAutoSleep, disableAutoSleep, forceDoubleTapEnable) = FromBytes(rawBytes, out remainingBytes);

            // The count subtracts the two offsets, so remainingBytes must point into
            // rawBytes.Array. Example: with rawBytes at offset 10 and the remainder at 13, the
            // kept segment is the three bytes 10 to 12.
            this._rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            this.InhibitAutoSleep = inhibitAutoSleep;
            this.DisableAutoSleep = disableAutoSleep;
            this.ForceDoubleTapEnable = forceDoubleTapEnable;
        }

        public byte Length { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool InhibitAutoSleep { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool DisableAutoSleep { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool ForceDoubleTapEnable { get; }

        /// <summary>
        /// Example: with only forceDoubleTapEnable set, the output is 0x02, 0x00, 0x01.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool inhibitAutoSleep, bool disableAutoSleep, bool forceDoubleTapEnable)
        {
            var bytes = new List<byte>();

            const byte length = 2;
            bytes.Add(length);

            var data = 0x00;
            if (inhibitAutoSleep) { data |= 0x02; }

            if (disableAutoSleep) { data |= 0x04; }

            bytes.Add((byte)data);

            data = 0x00;

            if (forceDoubleTapEnable) { data |= 0x01; }

            bytes.Add((byte)data);

            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Throws if the buffer is empty, or shorter than its own length byte plus one.
        /// </summary>
        public static (byte Length, bool InhibitAutoSleep, bool DisableAutoSleep, bool ForceDoubleTapEnable) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for ImuGetControlFlagsV1");
            }

            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException("bytes", "The aid returned insufficient data for ImuGetControlFlagsV1");
            }

            // Flags are read by position, and a flag whose byte is absent reads false; for
            // example, length 0 in a one-byte buffer leaves all three false.
            var inhibitAutoSleep = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            var disableAutoSleep = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x04) != 0;
            var forceDoubleTapEnable = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 0x01) != 0;

            // The reply spans at least the length byte. For [0x02, 0x06, 0x01, 0xAA], inhibit,
            // disable and force are all true, and the remainder is the single byte 0xAA.
            remainingBytes = bytes.Count <= Math.Max(1, length + 1)
                ? PiccoloProtocolExtensions.EmptyByteArray
                : bytes.Skip(Math.Max(1, length + 1));

            return (length, inhibitAutoSleep, disableAutoSleep, forceDoubleTapEnable);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder("ImuGetControlFlagsV1Response(");
            sb.Append(string.Format("{0}: {1}", nameof(Length), Length));
            sb.Append(string.Format(", {0}: {1}", nameof(InhibitAutoSleep), InhibitAutoSleep));
            sb.Append(string.Format(", {0}: {1}", nameof(DisableAutoSleep), DisableAutoSleep));
            sb.Append(string.Format(", {0}: {1}", nameof(ForceDoubleTapEnable), ForceDoubleTapEnable));
            // Appends the kept raw bytes as hex, preceded by their count.
            sb.Append(string.Format(", ResponseBytes: [{0}] {1}", this._rawBytes.Count, this._rawBytes.ToHexString(" ")));
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}
