/*
 * Decodes and encodes one 4-byte record of the new-battery log: a big-endian 16-bit voltage at
 * offset 0 and a fixed-point energy value at offset 2. The constructor decodes through FromBytes
 * and keeps the original segment for GetBytes. ArrayFromBytes slices a buffer into records and
 * builds one instance per record. ToBytes writes the same 4-byte layout from plain values.
 * Equality and hashing use only the two decoded values, not the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
// ReSharper disable RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    

    internal class AfsReadNewBatteryLogV1NewBatteryV1aFrame : IAfsReadNewBatteryLogV1NewBatteryV1aFrame
    {
        /// <summary>
        /// Kept exactly as given, including any bytes past the first four, so GetBytes returns the
        /// input rather than a re-encoding.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadNewBatteryLogV1NewBatteryV1aFrame(ArraySegment<byte> rawBytes)
        {
            var decoded = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            this.Voltage = decoded.Voltage;
            this.EnergyConsumed = decoded.EnergyConsumed;

            this.Voltage.ThrowIfOutOfBounds(nameof(this.Voltage), (ushort)0, ushort.MaxValue);
            // Energy is held to the same range the fixed-point codec is given; 4095.9375 is 4096
            // minus 1/16, the largest value that fits 12 integer bits and 4 fraction bits.
            this.EnergyConsumed.ThrowIfOutOfBounds(nameof(this.EnergyConsumed), 0.0, 4095.9375);
        }
        public ushort Voltage { get; }
        public double EnergyConsumed { get; }

        public static IReadOnlyList<byte> ToBytes(
            ushort voltage,
            double energyConsumed)
        {
            var bytes = new List<byte>();
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            // Uses the same range and bit arguments as FromBytes, so encoding and decoding stay
            // symmetric.
            bytes.AddRange(energyConsumed.ToFixedPointBytes(0.0, 4095.9375, false, 12, 4));
            // Pads with zero bytes up to the fixed 4-byte record length.
            if (bytes.Count < (int)4)
            {
                bytes.AddRange(new byte[(int)4 - bytes.Count]);
            }
            return bytes;
        }

        public static (ushort Voltage, double EnergyConsumed) FromBytes(ArraySegment<byte> bytes)
        {
            // A field whose bytes lie past the end of a short segment decodes as zero instead of
            // throwing; a 3-byte segment yields the voltage and 0.0 energy.
            var voltage = bytes.Count < (int)2 ? (ushort)0 : bytes.GetUInt16(0, true);
            var energyConsumed = bytes.Count < (int)4 ? 0.0 : bytes.GetDoubleFromFixedPointBytes(2, 0.0, 4095.9375, false, 12, 4);
            return (voltage, energyConsumed);
        }

        public static IAfsReadNewBatteryLogV1NewBatteryV1aFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // The array holds whole records only: 10 bytes at 4 per record gives length 2, and the
            // trailing 2 bytes are dropped by the break below.
            AfsReadNewBatteryLogV1NewBatteryV1aFrame[] frames = new AfsReadNewBatteryLogV1NewBatteryV1aFrame[bytes.Count / numBytesPerFrame];
            int recordCount = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    // not enough bytes for a record
                    break;
                }

                ArraySegment<byte> recordBytes;
                // A record declared shorter than 4 bytes is copied into a zeroed 4-byte buffer, so
                // its missing fields decode as zero; longer records are sliced in place without
                // copying.
                if (numBytesPerFrame < 4)
                {
                    var frameBytes = new byte[4];
                    Array.Copy(bytes.Array, bytes.Offset + i, frameBytes, 0, numBytesPerFrame);
                    recordBytes = new ArraySegment<byte>(frameBytes);
                }
                else
                {
                    recordBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                frames[recordCount++] = new AfsReadNewBatteryLogV1NewBatteryV1aFrame(recordBytes);
            }

            return frames;
        }

        /// <summary>
        /// Value equality on the decoded fields: two frames with different extra raw bytes but the
        /// same voltage and energy compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((object)this == obj)
            {
                // a==a
                return true;
            }

            if (!(obj is AfsReadNewBatteryLogV1NewBatteryV1aFrame toCompare))
            {
                // type mismatch
                return false;
            }

            return this.Voltage.Equals(toCompare.Voltage)
                   && this.EnergyConsumed.Equals(toCompare.EnergyConsumed)
                   ;
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, each scaled by 397 and XORed together.
        /// </summary>
        public override int GetHashCode()
        {
            return 0
                   ^ this.Voltage.GetHashCode() *397
                   ^ this.EnergyConsumed.GetHashCode() *397
                   ;
        }

        public override string ToString()
        {
            var strBuilder = new StringBuilder(nameof(AfsReadNewBatteryLogV1NewBatteryV1aFrame) + "(");
            strBuilder.Append($"{nameof(this.Voltage)}: {this.Voltage}");
            strBuilder.Append($", {nameof(this.EnergyConsumed)}: {this.EnergyConsumed}");
            strBuilder.Append(")");
            return strBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This class answers to its own frame view and the new-battery base view; both
        /// default-frame views return null.
        /// </summary>
        public IAfsReadNewBatteryLogV1NewBatteryV1aFrame AsNewBatteryV1aFrame()
        {
            return this;
        }

        public IAfsReadNewBatteryLogV1DefaultFrame AsDefaultFrame()
        {
            return null;
        }

        public IAfsReadNewBatteryLogV1NewBatteryBaseFrame AsNewBatteryBaseFrame()
        {
            return this;
        }

        public IAfsReadNewBatteryLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return null;
        }
    }
}
