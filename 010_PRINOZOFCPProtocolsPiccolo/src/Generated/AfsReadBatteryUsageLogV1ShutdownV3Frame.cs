/*
 * Turns one 10-byte shutdown record of a battery usage log into checked values, and back. The
 * constructor runs FromBytes, keeps the source segment, then holds each decoded value to fixed
 * bounds, so a built frame carries only in-range values. ToBytes packs the same nine values at the
 * offsets FromBytes reads, including the tag 2 in the top bits of byte 9 that FromBytes demands.
 * ArrayFromBytes cuts a buffer into equal frames and sends each through the constructor.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1ShutdownV3Frame : IAfsReadBatteryUsageLogV1ShutdownV3Frame
    {
        /// <summary>
        /// The caller's segment, held without copying, so GetBytes reflects later writes to the
        /// underlying array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Fixed for this type and not read from the bytes; FromBytes only checks the tag bits.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Shutdown;

        public AfsReadBatteryUsageLogV1ShutdownV3Frame(ArraySegment<byte> rawBytes)
        {
            // Decoding runs first, so a frame whose byte 9 lacks tag 2 throws before any property
            // is set.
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
            // The four percentage bytes can decode up to 127 (7 bits) but must be at most 100, and
            // Interval can reach 63 (6 bits) but must be at most 59. Voltage and BootCount bounds
            // match the full range their bits can hold.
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
        /// Always succeeds for this record kind, since the state of charge is a plain field here.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = this.StateOfCharge;
            return true;
        }

        /// <summary>
        /// Writes big-endian voltage at bytes 0–1, the four percentage bytes at 2–5 and the
        /// fixed-point power from byte 6. Nothing is masked, so bootCount must stay within 0–15 and
        /// interval within 0–63, or their bits spill into the reason nibble or the tag bits.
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
            // Byte 8 packs bootCount in the low nibble and the reason in the high one: bootCount 3
            // with reason value 2 gives 0x23.
            byte b = 0;
            b |= bootCount;
            b |= (byte)((int)shutdownReason << 4);
            bytes.Add(b);
            // Byte 9 packs interval in the low 6 bits and tag 2 in the top two: interval 30 gives
            // 0b10011110 = 158.
            b = 0;
            b |= interval;
            b |= (byte)(2 << 6);
            bytes.Add(b);
            // Pads only when the output is under 10 bytes; longer output is returned unchanged.
            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Reads every field at a fixed offset; a field whose bytes lie past the segment's end
        /// decodes as zero. The top bit of bytes 2–5 is dropped by the 7-bit masks.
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
            // The high nibble of byte 8 shifted down by 4: byte 0xA7 gives reason value 10 and
            // bootCount 7.
            ShutdownReasons shutdownReason = (ShutdownReasons)(bytes.Count < 9 ? default : ((byte)(bytes.Array[bytes.Offset + 8] & 0b11110000) >> 4));
            byte interval = bytes.Count < 10 ? default : (byte)(bytes.Array[bytes.Offset + 9] & 0b00111111);
            // The top two bits of byte 9 must be 0b10; any other tag throws
            // PiccoloProtocolCommandException.
            if ((byte)((byte)(bytes.Array[bytes.Offset + 9] & 0b11000000) >> 6) != 2)
            {
                throw new PiccoloProtocolCommandException("Unexpected recordType value");
            }
            return (voltage, level, stateOfCharge, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval);
        }

        /// <summary>
        /// Frame count is Count / numBytesPerFrame, so a trailing partial frame is dropped: 25
        /// bytes at 10 per frame give two frames. A numBytesPerFrame of zero throws
        /// DivideByZeroException here.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1ShutdownV3Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            AfsReadBatteryUsageLogV1ShutdownV3Frame[] frames = new AfsReadBatteryUsageLogV1ShutdownV3Frame[bytes.Count / numBytesPerFrame];
            int next = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> frameBytes;
                // Short frames are copied into a zero-filled 10-byte buffer so every fixed offset
                // exists. Longer ones are wrapped in place, sharing the caller's array, and bytes
                // past index 9 stay in the raw segment but are never decoded.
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
                frames[next++] = new AfsReadBatteryUsageLogV1ShutdownV3Frame(frameBytes);
            }
            return frames;
        }

        /// <summary>
        /// Compares decoded values and RecordType, not raw bytes, so frames differing only in
        /// undecoded bits or trailing bytes are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is AfsReadBatteryUsageLogV1ShutdownV3Frame))
            {
                return false;
            }
            var other = (AfsReadBatteryUsageLogV1ShutdownV3Frame)obj;
            return Equals(this.Voltage, other.Voltage) && Equals(this.Level, other.Level) && Equals(this.StateOfCharge, other.StateOfCharge) && Equals(this.BleStreaming, other.BleStreaming) && Equals(this.NfmiStreaming, other.NfmiStreaming) && Equals(this.AudioOutputPower, other.AudioOutputPower) && Equals(this.BootCount, other.BootCount) && Equals(this.ShutdownReason, other.ShutdownReason) && Equals(this.Interval, other.Interval) && Equals(this.RecordType, other.RecordType);
        }

        /// <summary>
        /// Each field hash gets the same factor 397 and is XORed, so frames that Equals matches
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (int)(0
                 ^ (Voltage.GetHashCode() * 397) ^ (Level.GetHashCode() * 397) ^ (StateOfCharge.GetHashCode() * 397) ^ (BleStreaming.GetHashCode() * 397) ^ (NfmiStreaming.GetHashCode() * 397) ^ (AudioOutputPower.GetHashCode() * 397) ^ (BootCount.GetHashCode() * 397) ^ (ShutdownReason.GetHashCode() * 397) ^ (Interval.GetHashCode() * 397) ^ (RecordType.GetHashCode() * 397));
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadBatteryUsageLogV1ShutdownV3Frame(");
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
        /// Returns itself here and in AsShutdownBaseFrame; every other As* returns null, so callers
        /// find the record kind with a null check.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => this;

        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => default;

        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => default;

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => default;

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => default;

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => default;

        /// <summary>
        /// Non-null because this record is a shutdown kind and so also serves the shared shutdown
        /// view.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => this;

        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => default;

        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => default;
    }
}
