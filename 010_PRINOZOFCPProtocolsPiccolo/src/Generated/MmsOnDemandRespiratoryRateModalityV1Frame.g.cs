using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandRespiratoryRateModalityV1Frame : IMmsOnDemandRespiratoryRateModalityV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;

        public MmsOnDemandRespiratoryRateModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var data = MmsOnDemandRespiratoryRateModalityV1Frame.FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            RespiratoryRate = data.Item1;
            Invalid = data.Item2;
            ValidityValue = data.Item3;
            RespiratoryRate.ThrowIfOutOfBounds(nameof(RespiratoryRate), 0.0, 63.75);
            ValidityValue.ThrowIfOutOfBounds(nameof(ValidityValue), 0.0, 100.0);
        }

        /// <summary>
        ///     RR in BPM
        /// </summary>
        public double RespiratoryRate { get; }

        /// <summary>
        ///     True when signal quality insufficient for measurement.
        /// </summary>
        public bool Invalid { get; }

        /// <summary>
        ///     0-100% measurement confidence metric. Provided by internal filters and algorithms.
        /// </summary>
        public double ValidityValue { get; }

        public static IReadOnlyList<byte> ToBytes(double respiratoryRate, bool invalid, double validityValue)
        {
            var bytes = new List<byte>();
            bytes.AddRange(respiratoryRate.ToFixedPointBytes(0, 63.75, false, 6, 2));
            byte temp = 0;
            if (invalid)
            {
                temp |= 0b00000001;
            }

            temp |= (byte)(validityValue.ToFixedPointBytes(0, 100, false, 7, 0).GetUInt24(0) << 1);
            bytes.Add(temp);
            if (bytes.Count < 7)
            {
                bytes.AddRange(new byte[7 - bytes.Count]);
            }

            return bytes;
        }

        public static (double RespiratoryRate, bool Invalid, double ValidityValue) FromBytes(ArraySegment<byte> bytes)
        {
            var respiratoryRate = bytes.GetDoubleFromFixedPointBytes(0, 0, 63.75, false, 6, 2);
            var invalid = (bytes.Array[bytes.Offset+1] & 0b00000001) != 0;
            var validityValue = new[] { (byte)(bytes.Array[bytes.Offset + 1] >> 1) }.GetDoubleFromFixedPointBytes(0, 0, 100, false, 7, 0);
            return (respiratoryRate, invalid, validityValue);
        }

        public static IMmsOnDemandRespiratoryRateModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var res = new MmsOnDemandRespiratoryRateModalityV1Frame[bytes.Count / 7];
            var arrayIndex = 0;
            for (var i = 0; i < bytes.Count; i += 7)
            {
                if (bytes.Count - i < 7)
                {
                    break;
                }
                res[arrayIndex++] = new MmsOnDemandRespiratoryRateModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 7));
            }

            return res;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is MmsOnDemandRespiratoryRateModalityV1Frame other && Equals(RespiratoryRate, other.RespiratoryRate) && Equals(Invalid, other.Invalid) && Equals(ValidityValue, other.ValidityValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode = hashCode ^ RespiratoryRate.GetHashCode() * 397;
                hashCode = hashCode ^ Invalid.GetHashCode() * 397;
                hashCode = hashCode ^ ValidityValue.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder("MmsOnDemandRespiratoryRateModalityV1Frame(");
            sb.Append($"RespiratoryRate: {RespiratoryRate}");
            sb.Append($", Invalid: {Invalid}");
            sb.Append($", ValidityValue: {ValidityValue}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
