/*
 * Decodes and encodes the version-1 adaptive tuning state reply: a length byte, a flags byte with
 * AtActive in bit 0 and AtValid in bit 1, then one byte each for Intent and Environment, cast to
 * their V1 enums. The constructor calls the static FromBytes, keeps the slice belonging to this
 * reply for GetBytes and ToString, and returns the rest through remainingBytes. ToBytes writes the
 * same layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiGetAdaptiveTuningControlStateV1Response : IUiGetAdaptiveTuningControlStateV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constructor from bytes
        /// </summary>
        public UiGetAdaptiveTuningControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // The decode must run first, because where this reply ends decides both the kept slice
            // and the leftover bytes.
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // For input 03 03 02 01 AA, the length byte 3 marks four bytes as this reply, so
            // _rawBytes is 03 03 02 01 and AA is left over. Without leftovers, the whole input is
            // kept.
            _rawBytes = remainingBytes.Count > 0
                        ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset-rawBytes.Offset)
                        : rawBytes;

            AtActive = decoded.atActive;
            AtValid = decoded.atValid;
            Intent = decoded.intent;
            Environment = decoded.environment;
        }

        public byte Length { get; }

        public bool AtActive { get; }

        public bool AtValid { get; }

        public AdaptiveTuningIntents Intent { get; }

        public AdaptiveTuningAcousticEnvironmentCategories Environment { get; }

        /// <summary>
        /// Serializes UiGetAdaptiveTuningControlStateV1 response.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool atActive, bool atValid, AdaptiveTuningIntents intent, AdaptiveTuningAcousticEnvironmentCategories environment)
        {
            var bytes = new List<byte>();

            // fixed length
            const byte length = 0x03;
            // The length byte counts what follows: one flags byte and two enum bytes.
            bytes.Add(length);

            // Bit 0 carries atActive and bit 1 carries atValid. If both are true, the flags byte
            // is 0x03.
            byte bits = 0x00;
            if (atActive)
                bits |= 0x01;
            if (atValid)
                bits |= 0x02;
            bytes.Add(bits);
            bytes.AddRange(((int)intent).ToBigEndianBytes(1));
            bytes.AddRange(((int)environment).ToBigEndianBytes(1));

            // cannot go less than one
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);

            return bytes;
        }

        /// <summary>
        /// Deserialize UiGetAdaptiveTuningControlStateV1 from bytes
        /// </summary>        
        public static (byte length, bool atActive, bool atValid, AdaptiveTuningIntents intent, AdaptiveTuningAcousticEnvironmentCategories environment) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment throws, because the length byte itself is missing.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetAdaptiveTuningControlStateV1");

            var length = bytes.Array[bytes.Offset];
            // With a length byte of 3, fewer than four bytes in the segment throws
            // ArgumentOutOfRangeException.
            if (bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetAdaptiveTuningControlStateV1");

            // Both flags come from the same byte at offset 1. A segment too short to reach it
            // yields false for both.
            var atActive = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 0x01) == 0x01);
            var atValid = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 0x02) == 0x02);
            // The enum casts accept any byte value without checking it is a defined member. A
            // missing byte gives 0.
            var intent = (AdaptiveTuningIntents)(bytes.Count>=3 ? bytes.Array[bytes.Offset + 2] : 0);
            var environment = (AdaptiveTuningAcousticEnvironmentCategories)(bytes.Count>=4 ? bytes.Array[bytes.Offset + 3] : 0);

            // return any extra bytes
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, atActive, atValid, intent, environment);
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new StringBuilder(nameof(UiGetAdaptiveTuningControlStateV1Response) + "(");

            strBuilder.Append($"Length: {Length}");
            strBuilder.Append($", AtActive: {AtActive}");
            strBuilder.Append($", AtValid: {AtValid}");
            strBuilder.Append($", Intent: {Intent}");
            strBuilder.Append($", Environment: {Environment}");
            // Appends the count and hex dump of the kept slice only.
            strBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {(_rawBytes.ToHexString(" "))}");

            strBuilder.Append(")");
            return strBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the kept slice, which still refers to the caller's array.
            return _rawBytes;
        }
    }
}
