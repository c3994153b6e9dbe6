/*
 * Decodes and encodes a 10-byte shutdown entry from a battery usage log. Construction goes through
 * FromBytes, stores the given segment, then runs bound checks on every decoded value, so an
 * existing instance never holds an out-of-range field. ToBytes lays out the same values at the
 * offsets FromBytes expects, setting the two-bit tag 2 in byte 9 that decoding insists on.
 * ArrayFromBytes slices a buffer into equal-length entries and builds one instance per entry.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1ShutdownV4aFrame : IAfsReadBatteryUsageLogV1ShutdownV4aFrame
    {
        /// <summary>
        /// Kept as given, not copied; GetBytes returns this same view of the caller's array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constant for this class; the bytes only supply a tag that FromBytes validates.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Shutdown;

        public AfsReadBatteryUsageLogV1ShutdownV4aFrame(ArraySegment<byte> rawBytes)
        {
            // If the tag check in FromBytes fails, the constructor throws before storing anything.
            var deserialized = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Voltage = deserialized.Voltage;
            Level = deserialized.Level;
            StateOfCharge = deserialized.StateOfCharge;
            BleStreaming = deserialized.BleStreaming;
            NfmiStreaming = deserialized.NfmiStreaming;
            AudioOutputPower = deserialized.AudioOutputPower;
            BootCount = deserialized.BootCount;
            ShutdownReason = deserialized.ShutdownReason;
            Interval = deserialized.Interval;
            // Percentage bytes are masked to 7 bits (0–127) yet limited to 100, and Interval has 6
            // bits (0–63) yet is limited to 59. The Voltage and BootCount bounds equal what their
            // bits can hold.
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), (ushort)0, (ushort)65535);
            Level.ThrowIfOutOfBounds(nameof(Level), (byte)0, (byte)100);
            StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), (byte)0, (byte)100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), (byte)0, (byte)100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), (byte)0, (byte)100);
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0d, 48d);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), (byte)0, (byte)15);
            Interval.ThrowIfOutOfBounds(nameof(Interval), (byte)0, (byte)59);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte StateOfCharge { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        public double AudioOutputPower { get; }

        public byte BootCount { get; }

        public ShutdownReasons ShutdownReason { get; }

        public byte Interval { get; }

        /// <summary>
        /// Returns true for every instance because this entry layout always carries a state of
        /// charge.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = this.StateOfCharge;
            return true;
        }

        /// <summary>
        /// Produces big-endian voltage in bytes 0–1, the percentage bytes in 2–5 and fixed-point
        /// power from byte 6. Inputs are not masked: bootCount above 15 leaks into the reason
        /// nibble and interval above 63 into the tag bits.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount, ShutdownReasons shutdownReason, byte interval)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(stateOfCharge);
            bytes.Add(bleStreaming);
            bytes.Add(nfmiStreaming);
            bytes.AddRange(audioOutputPower.ToFixedPointBytes(0, 48, false, 6, 2));
            bytes.Add(0);
            // Byte 8 holds bootCount in bits 0–3 and the reason in bits 4–7: bootCount 5 with
            // reason value 1 gives 0x15.
            byte b = 0;
            b |= bootCount;
            b |= (byte)((int)shutdownReason << 4);
            bytes.Add(b);
            // Byte 9 holds interval in bits 0–5 and tag 2 in bits 6–7: interval 59 gives 128 + 59
            // = 187.
            b = 0;
            b |= interval;
            b |= (byte)(2 << 6);
            bytes.Add(b);
            // Zero-pads only output under 10 bytes; it never trims longer output.
            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Each field comes from a fixed offset and becomes zero when the segment ends before it.
        /// Masks of 0x7F on bytes 2–5 ignore their top bit.
        /// </summary>
        public static (ushort Voltage,
   byte Level,
   byte StateOfCharge,
   byte BleStreaming,
   byte NfmiStreaming,
   double AudioOutputPower,
   byte BootCount,
   ShutdownReasons ShutdownReason,
   byte Interval) FromBytes(ArraySegment<byte> bytes)
        {
            ushort voltage = bytes.Count < 2 ? default : bytes.GetUInt16(0, true);
            byte level = bytes.Count < 3 ? default : (byte)(bytes.Array[bytes.Offset + 2] & 0b01111111);
            byte stateOfCharge = bytes.Count < 4 ? default : (byte)(bytes.Array[bytes.Offset + 3] & 0b01111111);
            byte bleStreaming = bytes.Count < 5 ? default : (byte)(bytes.Array[bytes.Offset + 4] & 0b01111111);
            byte nfmiStreaming = bytes.Count < 6 ? default : (byte)(bytes.Array[bytes.Offset + 5] & 0b01111111);
            double audioOutputPower = bytes.Count < 7 ? default : bytes.GetDoubleFromFixedPointBytes(6, 0, 48, false, 6, 2);
            byte bootCount = bytes.Count < 9 ? default : (byte)(bytes.Array[bytes.Offset + 8] & 0b00001111);
            // Byte 0x3C yields reason value 3 from the upper nibble and bootCount 12 from the
            // lower.
            ShutdownReasons shutdownReason = (ShutdownReasons)(bytes.Count < 9 ? default : ((byte)(bytes.Array[bytes.Offset + 8] & 0b11110000) >> 4));
            byte interval = bytes.Count < 10 ? default : (byte)(bytes.Array[bytes.Offset + 9] & 0b00111111);
            // Bits 6–7 of byte 9 must equal 2; otherwise PiccoloProtocolCommandException is thrown
            // and no fields are returned.
            if ((byte)((byte)(bytes.Array[bytes.Offset + 9] & 0b11000000) >> 6) != 2)
            {
                throw new PiccoloProtocolCommandException("Unexpected recordType value");
            }
            return (voltage, level, stateOfCharge, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval);
        }

        /// <summary>
        /// The result length is Count / numBytesPerFrame, so leftover bytes are dropped: 34 bytes
        /// at 10 each give three entries and discard 4. A frame size of zero throws
        /// DivideByZeroException at allocation.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1ShutdownV4aFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            AfsReadBatteryUsageLogV1ShutdownV4aFrame[] frames = new AfsReadBatteryUsageLogV1ShutdownV4aFrame[bytes.Count / numBytesPerFrame];
            int next = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> frameBytes;
                // Entries under 10 bytes go into a fresh zeroed 10-byte array so each offset is
                // readable. Entries of 10 or more are wrapped in place over the caller's array,
                // and anything past index 9 is kept in the raw view but not decoded.
                if (numBytesPerFrame < 10)
                {
                    var paddedBytes = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, paddedBytes, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(paddedBytes);
                }
                else
                {
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                frames[next++] = new AfsReadBatteryUsageLogV1ShutdownV4aFrame(frameBytes);
            }
            return frames;
        }

        /// <summary>
        /// Only the decoded values and RecordType take part, so raw bytes that differ in bits the
        /// masks drop still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is AfsReadBatteryUsageLogV1ShutdownV4aFrame))
            {
                return false;
            }
            var other = (AfsReadBatteryUsageLogV1ShutdownV4aFrame)obj;
            return Equals(this.Voltage, other.Voltage) && Equals(this.Level, other.Level) && Equals(this.StateOfCharge, other.StateOfCharge) && Equals(this.BleStreaming, other.BleStreaming) && Equals(this.NfmiStreaming, other.NfmiStreaming) && Equals(this.AudioOutputPower, other.AudioOutputPower) && Equals(this.BootCount, other.BootCount) && Equals(this.ShutdownReason, other.ShutdownReason) && Equals(this.Interval, other.Interval) && Equals(this.RecordType, other.RecordType);
        }

        /// <summary>
        /// Every field hash is multiplied by 397 and XORed together, which keeps instances that
        /// Equals matches on the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (int)(0
                 ^ (Voltage.GetHashCode() * 397) ^ (Level.GetHashCode() * 397) ^ (StateOfCharge.GetHashCode() * 397) ^ (BleStreaming.GetHashCode() * 397) ^ (NfmiStreaming.GetHashCode() * 397) ^ (AudioOutputPower.GetHashCode() * 397) ^ (BootCount.GetHashCode() * 397) ^ (ShutdownReason.GetHashCode() * 397) ^ (Interval.GetHashCode() * 397) ^ (RecordType.GetHashCode() * 397));
            }
        }

        /// <summary>
        /// Readable dump of all decoded fields followed by RecordType.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadBatteryUsageLogV1ShutdownV4aFrame(");
            stringBuilder.Append($"Voltage: {Voltage}");
            stringBuilder.Append($", Level: {Level}");
            stringBuilder.Append($", StateOfCharge: {StateOfCharge}");
            stringBuilder.Append($", BleStreaming: {BleStreaming}");
            stringBuilder.Append($", NfmiStreaming: {NfmiStreaming}");
            stringBuilder.Append($", AudioOutputPower: {AudioOutputPower}");
            stringBuilder.Append($", BootCount: {BootCount}");
            stringBuilder.Append($", ShutdownReason: {ShutdownReason}");
            stringBuilder.Append($", Interval: {Interval}");
            stringBuilder.Append($", RecordType: {RecordType}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        // Conversions

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Yields this instance here and in AsShutdownBaseFrame; every other As* yields null,
        /// letting callers detect the entry type by a null test.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => this;

        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => default;

        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => default;

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => default;

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => default;

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => default;

        /// <summary>
        /// This entry is a shutdown kind, so the shared shutdown view is the instance itself.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => this;

        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => default;
    }
}
