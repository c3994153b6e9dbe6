/*
 * Decodes and encodes an eight-byte battery usage log record whose last two bytes pack a boot
 * count, a shutdown reason, an interval and a record type. The constructor runs FromBytes over the
 * raw segment, copies each decoded value into a read-only property and then range-checks the
 * values. ToBytes builds the same layout from separate values, and ArrayFromBytes slices a buffer
 * into fixed-size records and builds one frame from each. The major and minor numbers given at
 * construction, together with the decoded RecordType, decide which As* conversion builds a typed
 * frame from the same raw bytes and which returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using static PRINOZO.Common.Extensions.System.ReadOnlyListExtensions;
using static PRINOZO.Common.Extensions.System.IntExtensions;
using static PRINOZO.Common.Extensions.System.DoubleExtensions;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class AfsReadBatteryUsageLogV1DefaultFrame : IAfsReadBatteryUsageLogV1DefaultFrame
    {
        /// <summary>
        /// The exact segment passed in, kept for GetBytes and handed unchanged to the
        /// version-specific frames; it is a view over the caller's array, not a copy, unless
        /// ArrayFromBytes padded it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Protocol version pair that, together with RecordType, gates the As* conversions; it
        /// plays no part in Equals, GetHashCode or ToString.
        /// </summary>
        private readonly byte _major;

        private readonly byte _minor;

        public AfsReadBatteryUsageLogV1DefaultFrame(byte major, byte minor, ArraySegment<byte> rawBytes)
        {
             _major = major;
             _minor = minor;
            // Decoding comes first so the properties can be assigned; the range checks below run
            // only after every property holds its decoded value.
            var values = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Voltage = values.Voltage;
            Level = values.Level;
            BleStreaming = values.BleStreaming;
            NfmiStreaming = values.NfmiStreaming;
            AudioOutputPower = values.AudioOutputPower;
            BootCount = values.BootCount;
            ShutdownReason = values.ShutdownReason;
            Interval = values.Interval;
            RecordType = values.RecordType;
            // Level, BleStreaming and NfmiStreaming decode from seven bits, so values 101 to 127
            // fall outside the 0 to 100 range checked here. Interval's six bits allow 60 to 63,
            // which are also outside its range. ShutdownReason and RecordType get no check.
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), 0, 65535);
            Level.ThrowIfOutOfBounds(nameof(Level), 0, 100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), 0, 100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), 0, 100);
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0, 48);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 15);
            Interval.ThrowIfOutOfBounds(nameof(Interval), 0, 59);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        public double AudioOutputPower { get; }

        public byte BootCount { get; }

        public ShutdownReasons ShutdownReason { get; }

        public byte Interval { get; }

        public BatteryLogRecordTypes RecordType { get; }

        /// <summary>
        /// Writes voltage as two big-endian bytes, then Level, BleStreaming and NfmiStreaming as
        /// one byte each, then the fixed-point audio power. Byte 6 takes bootCount in the low
        /// nibble and shutdownReason in the high nibble; byte 7 takes interval in the low six bits
        /// and recordType in the top two. Values are OR'd in unmasked, so bootCount must fit in 4
        /// bits and interval in 6 bits, or they spill into the neighbouring field.
        /// </summary>
        [NotNull]
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount, ShutdownReasons shutdownReason, byte interval, BatteryLogRecordTypes recordType)
        {
            var bytes = new List<byte>();
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(bleStreaming);
            bytes.Add(nfmiStreaming);
            // Uses the same fixed-point parameters that FromBytes decodes with at offset 5;
            // changing only one side breaks the round trip.
            bytes.AddRange(audioOutputPower.ToFixedPointBytes(0, 48, false, 6, 2));
            byte flagsByte = 0;
            flagsByte |= (byte) bootCount;
            // Example: bootCount 5 and shutdownReason 3 give 0x05 | 0x30 = 0x35.
            flagsByte |= (byte) ((byte) shutdownReason << 4);
            bytes.Add(flagsByte);
            flagsByte = 0;
            flagsByte |= (byte) interval;
            // Example: interval 10 and recordType 1 give 0x0A | 0x40 = 0x4A.
            flagsByte |= (byte) ((byte) recordType << 6);
            bytes.Add(flagsByte);
            // Pads with zero bytes so the result is never shorter than the eight bytes FromBytes
            // reads.
            if (bytes.Count < 8)
            {
                bytes.AddRange(new byte[8 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Reads each field from a fixed offset. A field whose byte lies past the end of the
        /// segment decodes as zero rather than throwing, so a short segment yields a frame with its
        /// trailing fields zeroed. The Level and streaming bytes drop their top bit.
        /// </summary>
        public static (ushort Voltage, byte Level, byte BleStreaming, byte NfmiStreaming, double AudioOutputPower, byte BootCount, ShutdownReasons ShutdownReason, byte Interval, BatteryLogRecordTypes RecordType) FromBytes(ArraySegment<byte> bytes)
        {
            ushort voltage = bytes.Count < 2 ? default(ushort) : bytes.GetUInt16(0);
            byte level = bytes.Count < 3 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 2] & 0b_0111_1111);
            byte bleStreaming = bytes.Count < 4 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 3] & 0b_0111_1111);
            byte nfmiStreaming = bytes.Count < 5 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 4] & 0b_0111_1111);
            double audioOutputPower = bytes.Count < 6 ? default(double) : bytes.GetDoubleFromFixedPointBytes(5, 0, 48, false, 6, 2);
            byte bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 0b_0000_1111);
            // The byte cast binds before the shift, so the masked high nibble is shifted as an
            // int: byte 0x35 gives 0x30 >> 4 = 3.
            ShutdownReasons shutdownReason = (ShutdownReasons) (bytes.Count < 7 ? default(byte) : (byte) (bytes.Array[bytes.Offset + 6] & 0b_1111_0000) >> 4);
            byte interval = bytes.Count < 8 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 7] & 0b_0011_1111);
            // Top two bits of byte 7: 0x4A gives 0x40 >> 6 = 1.
            BatteryLogRecordTypes recordType = (BatteryLogRecordTypes) (bytes.Count < 8 ? default(byte) : (byte) (bytes.Array[bytes.Offset + 7] & 0b_1100_0000) >> 6);
            return (voltage, level, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval, recordType);
        }
        /// <summary>
        /// Splits bytes into consecutive records of numBytesPerFrame bytes each. The array length
        /// is Count / numBytesPerFrame, so a trailing partial record is dropped: 20 bytes at 8 per
        /// frame give 2 frames, and the last 4 bytes are ignored. A numBytesPerFrame of 0 throws
        /// DivideByZeroException at the allocation.
        /// </summary>
        [NotNull]
        public static IAfsReadBatteryUsageLogV1DefaultFrame[] ArrayFromBytes(byte major, byte minor, ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1DefaultFrame[bytes.Count / numBytesPerFrame];
            int framesIndex = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Stops before a partial record, which keeps framesIndex within the array sized by
                // integer division.
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> framebytes;
                // Records shorter than eight bytes are copied into a zero-filled 8-byte array, so
                // fields beyond numBytesPerFrame decode as 0. With 6 bytes per frame, BootCount,
                // ShutdownReason, Interval and RecordType are all 0.
                if (numBytesPerFrame < 8)
                {
                    var frameSizedArray = new byte[8];
                    Array.Copy(bytes.Array, bytes.Offset + i, frameSizedArray, 0, numBytesPerFrame);
                    framebytes = new ArraySegment<byte>(frameSizedArray);
                }
                else
                {
                    // Records of eight bytes or more are views into the caller's array without
                    // copying, so later writes to that array show through GetBytes and through
                    // frames built later by the As* conversions.
                    framebytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                frames[framesIndex++] = new AfsReadBatteryUsageLogV1DefaultFrame(major, minor, framebytes);
            }
            return frames;
        }

        /// <summary>
        /// Compares decoded values only. The raw bytes and the major/minor pair are ignored, so the
        /// same record read under different versions compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) 
                return true;
            if (!(obj is AfsReadBatteryUsageLogV1DefaultFrame)) 
                return false;
            var other = (AfsReadBatteryUsageLogV1DefaultFrame)obj;
            return
                Equals(Voltage, other.Voltage) &&
                Equals(Level, other.Level) &&
                Equals(BleStreaming, other.BleStreaming) &&
                Equals(NfmiStreaming, other.NfmiStreaming) &&
                Equals(AudioOutputPower, other.AudioOutputPower) &&
                Equals(BootCount, other.BootCount) &&
                Equals(ShutdownReason, other.ShutdownReason) &&
                Equals(Interval, other.Interval) &&
                Equals(RecordType, other.RecordType);
        }

        /// <summary>
        /// Hashes exactly the fields Equals compares, which keeps the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = 0;
                result = result ^ (Voltage.GetHashCode() * 397);
                result = result ^ (Level.GetHashCode() * 397);
                result = result ^ (BleStreaming.GetHashCode() * 397);
                result = result ^ (NfmiStreaming.GetHashCode() * 397);
                result = result ^ (AudioOutputPower.GetHashCode() * 397);
                result = result ^ (BootCount.GetHashCode() * 397);
                result = result ^ (ShutdownReason.GetHashCode() * 397);
                result = result ^ (Interval.GetHashCode() * 397);
                result = result ^ (RecordType.GetHashCode() * 397);
                return result;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder(@"AfsReadBatteryUsageLogV1DefaultFrame(");
            sb.Append($"Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", BleStreaming: {BleStreaming}");
            sb.Append($", NfmiStreaming: {NfmiStreaming}");
            sb.Append($", AudioOutputPower: {AudioOutputPower}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ShutdownReason: {ShutdownReason}");
            sb.Append($", Interval: {Interval}");
            sb.Append($", RecordType: {RecordType}");
            sb.Append(@")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored segment itself, which may be longer than eight bytes, or a padded
        /// copy when ArrayFromBytes built the frame from a shorter record.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame()
        {
            return this;
        }

        /// <summary>
        /// Each As* conversion below needs an exact major/minor pair and the matching RecordType,
        /// and otherwise returns null. The pairs are 2.0 for the unsuffixed frames, 2.1 for V2a,
        /// 3.0 for V3, 4.0 for V4, and 4.1 for V4a and Timestamp. A successful call builds a new
        /// frame from the same raw bytes each time.
        /// </summary>
        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame()
        {
            if (_major != 2 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Periodic ? new AfsReadBatteryUsageLogV1PeriodicFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame()
        {
            if (_major != 2 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Periodic ? new AfsReadBatteryUsageLogV1PeriodicV2aFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame()
        {
            if (_major != 3 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Periodic ? new AfsReadBatteryUsageLogV1PeriodicV3Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame()
        {
            if (_major != 4 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Periodic ? new AfsReadBatteryUsageLogV1PeriodicV4Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame()
        {
            if (_major != 4 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Periodic ? new AfsReadBatteryUsageLogV1PeriodicV4aFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame()
        {
            if (_major != 2 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Shutdown ? new AfsReadBatteryUsageLogV1ShutdownFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame()
        {
            if (_major != 2 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Shutdown ? new AfsReadBatteryUsageLogV1ShutdownV2aFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame()
        {
            if (_major != 3 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Shutdown ? new AfsReadBatteryUsageLogV1ShutdownV3Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame()
        {
            if (_major != 4 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Shutdown ? new AfsReadBatteryUsageLogV1ShutdownV4Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame()
        {
            if (_major != 4 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Shutdown ? new AfsReadBatteryUsageLogV1ShutdownV4aFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame()
        {
            if (_major != 2 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Startup ? new AfsReadBatteryUsageLogV1StartupFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame()
        {
            if (_major != 2 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Startup ? new AfsReadBatteryUsageLogV1StartupV2aFrame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame()
        {
            if (_major != 3 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Startup ? new AfsReadBatteryUsageLogV1StartupV3Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame()
        {
            if (_major != 4 || _minor != 0) return null;
            return RecordType == BatteryLogRecordTypes.Startup ? new AfsReadBatteryUsageLogV1StartupV4Frame(_rawBytes) : null;
        }

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
        {
            if (_major != 4 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Startup ? new AfsReadBatteryUsageLogV1StartupV4aFrame(_rawBytes) : null;
        }

        /// <summary>
        /// Timestamp records are recognised only under version 4.1.
        /// </summary>
        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            if (_major != 4 || _minor != 1) return null;
            return RecordType == BatteryLogRecordTypes.Timestamp ? new AfsReadBatteryUsageLogV1TimestampFrame(_rawBytes) : null;
        }

        /// <summary>
        /// Of the base-frame conversions, only this one returns this; the other four always return
        /// null.
        /// </summary>
        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return this;
        }

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame()
        {
            return null;
        }
    }
}
