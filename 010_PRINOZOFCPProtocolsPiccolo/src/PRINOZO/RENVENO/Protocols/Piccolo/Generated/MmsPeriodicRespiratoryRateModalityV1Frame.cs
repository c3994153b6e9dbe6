/*
 * Decodes and encodes the two-byte frames that each carry one respiratory-rate reading. Byte 0
 * holds the fixed-point rate, and byte 1 packs the invalid flag in bit 0 and the validity value in
 * bits 1 to 7. ArrayFromBytes cuts a frames area into two-byte segments and builds one frame from
 * each. The constructor parses each segment through FromBytes and range-checks the values. ToBytes
 * writes the same layout back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // configuration-no: v1.3.2
    // ProtocolConfigMessage: MmsPeriodicRespiratoryRateModalityV1Frame 
    // StatusMessage: PeriodicRespiratoryRateModalityV1Frame 
    internal class MmsPeriodicRespiratoryRateModalityV1Frame : IMmsPeriodicRespiratoryRateModalityV1Frame
    {
        /// <summary>
        /// The two bytes this frame was parsed from, returned as they stand by GetBytes; the
        /// segment shares its array with the caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        // RRt - respiratory rate [breaths per minute]
        public double RespiratoryRate { get; }

        // RRt - invalid measurement
        public bool Invalid { get; }

        // RRt - validity, value 0 to 100 [%]
        public double ValidityValue { get; }

        public MmsPeriodicRespiratoryRateModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var data = FromBytes(rawBytes);
            _rawBytes = rawBytes;

            RespiratoryRate = data.RespiratoryRate;
            Invalid = data.Invalid;
            ValidityValue = data.ValidityValue;

            // A value outside the range given to the fixed-point conversion throws here, so one
            // bad frame makes ArrayFromBytes and the enclosing message parse fail.
            DoubleExtensions.ThrowIfOutOfBounds(RespiratoryRate, nameof(RespiratoryRate), 0, 63.75);
            DoubleExtensions.ThrowIfOutOfBounds(ValidityValue, nameof(ValidityValue), 0, 100);
        }

        public static IReadOnlyList<byte> ToBytes(double respiratoryRate, bool invalid, double validityValue)
        {
            var result = new List<byte>();
            result.AddRange(respiratoryRate.ToFixedPointBytes(0, 63.75, false, 6, 2));
            byte byte2 = 0;
            if (invalid)
                byte2 |= 1;
            // The validity value is converted, shifted left one bit and cut to a byte, so it fills
            // bits 1 to 7 and leaves bit 0 to the invalid flag.
            byte2 |= (byte)(validityValue.ToFixedPointBytes(0, 100, false, 7, 0).GetUInt24(0, true) << 1);
            result.Add(byte2);
            // Padding
            if (result.Count < 2)
                result.AddRange(new byte[2 - result.Count]);

            return result;
        }

        public static (double RespiratoryRate, bool Invalid, double ValidityValue) FromBytes(ArraySegment<byte> bytes)
        {
            // Reads the byte at Offset and the one after it without checking the count;
            // ArrayFromBytes always passes exactly two. Example: a second byte of 0x65 sets
            // Invalid through bit 0 and hands 50 (0x65 >> 1) to the fixed-point conversion.
            double respiratoryRate = bytes.Array.GetDoubleFromFixedPointBytes(bytes.Offset, 0, 63.75, false, 6, 2);
            bool invalid = (bytes.Array[bytes.Offset + 1] & 1) != 0;
            double validityValue = new[] { (byte)(bytes.Array[bytes.Offset + 1] >> 1) }.GetDoubleFromFixedPointBytes(0, 0, 100, false, 7, 0);
            return (RespiratoryRate: respiratoryRate, Invalid: invalid, ValidityValue: validityValue);
        }

        public static IMmsPeriodicRespiratoryRateModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Sized by whole pairs, so an odd trailing byte is skipped: 5 bytes give 2 frames,
            // from offsets 0 and 2, and the loop breaks at offset 4.
            var result = new MmsPeriodicRespiratoryRateModalityV1Frame[bytes.Count / 2];
            int i = 0;
            for (int j = 0; j < bytes.Count; j += 2)
            {
                if ((bytes.Count - j) < 2)
                    break;
                result[i++] = new MmsPeriodicRespiratoryRateModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + j, 2));
            }

            return result;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            if (!(obj is MmsPeriodicRespiratoryRateModalityV1Frame other)) return false;

            // Only the decoded values are compared, not the raw bytes, so frames parsed from
            // different buffers with the same contents are equal.
            return
                Equals(RespiratoryRate, other.RespiratoryRate) &&
                Equals(Invalid, other.Invalid) &&
                Equals(ValidityValue, other.ValidityValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = 0;
                // Every field hash is scaled by the same 397 and XORed in, so frames that are
                // equal by Equals hash alike.
                result ^= RespiratoryRate.GetHashCode() * 397;
                result ^= Invalid.GetHashCode() * 397;
                result ^= ValidityValue.GetHashCode() * 397;

                return result;
            }
        }

        #endregion

        public override string ToString()
        {
            return $"{nameof(MmsPeriodicRespiratoryRateModalityV1Frame)}({string.Format($"RespiratoryRate: {RespiratoryRate}, Invalid: {Invalid}, ValidityValue: {ValidityValue}")})";
        }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
