using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandHeartRateModalityV1Frame : IMmsOnDemandHeartRateModalityV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;

        public MmsOnDemandHeartRateModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var data = MmsOnDemandHeartRateModalityV1Frame.FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            HeartRate = data.Item1;
            LowConfidence = data.Item2;
            Immature = data.Item3;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(HeartRate, nameof(HeartRate), 0, 255);
        }

        public byte HeartRate { get; }

        public bool LowConfidence { get; }

        public bool Immature { get; }

        public static IReadOnlyList<byte> ToBytes(byte heartRate, bool lowConfidence, bool immature)
        {
            var bytes = new List<byte>();
            bytes.AddRange(heartRate.ToBigEndianBytes(1));
            byte temp = 0;
            if (lowConfidence)
            {
                temp |= 0b00000001;
            }
            if (immature)
            {
                temp |= 0b00000010;
            }
            bytes.Add(temp);
            if (bytes.Count < 2)
            {
                bytes.AddRange(new byte[2 - bytes.Count]);
            }

            return bytes;
        }

        public static (byte HeartRate, bool LowConfidence, bool Immature) FromBytes(ArraySegment<byte> bytes)
        {
            var heartRate = bytes.Array[bytes.Offset];
            var lowConfidence = (bytes.Array[bytes.Offset+1] & 0b00000001) != 0;
            var immature = (bytes.Array[bytes.Offset+1] & 0b00000010) != 0;
            return (heartRate, lowConfidence, immature);
        }

        public static IMmsOnDemandHeartRateModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            var res = new MmsOnDemandHeartRateModalityV1Frame[bytes.Count / 2];
            var arrayIndex = 0;
            for (var i = 0; i < bytes.Count; i += 2)
            {
                if (bytes.Count - i < 2)
                {
                    break;
                }
                res[arrayIndex++] = new MmsOnDemandHeartRateModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 2));
            }

            return res;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is MmsOnDemandHeartRateModalityV1Frame other && Equals(HeartRate, other.HeartRate) && Equals(LowConfidence, other.LowConfidence) && Equals(Immature, other.Immature);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode = hashCode ^ HeartRate.GetHashCode() * 397;
                hashCode = hashCode ^ LowConfidence.GetHashCode() * 397;
                hashCode = hashCode ^ Immature.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder("MmsOnDemandHeartRateModalityV1Frame(");
            sb.Append($"HeartRate: {HeartRate}");
            sb.Append($", LowConfidence: {LowConfidence}");
            sb.Append($", Immature: {Immature}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
