/*
 * Decodes and encodes one ten-byte battery-log startup record. FromBytes reads voltage, level,
 * state of charge, a raw uint time value and boot count from fixed offsets, and it rejects any
 * frame whose byte 9 does not carry record type 1. ToBytes builds the same layout from field
 * values. The constructor runs FromBytes, range-checks the results and keeps the input segment so
 * GetBytes can return it unchanged. ArrayFromBytes cuts a buffer into equal chunks and builds one
 * instance per chunk.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1StartupV3Frame : IAfsReadBatteryUsageLogV1StartupV3Frame
    {
        /// <summary>
        /// This is the same for every instance. FromBytes accepts only record type bits 01, so the
        /// value is never taken from the bytes.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Startup;

        public AfsReadBatteryUsageLogV1StartupV3Frame(ArraySegment<byte> rawBytes)
        {
            // FromBytes runs before any assignment, so a frame with the wrong record type throws
            // out of the constructor before any property is set.
            var frame = FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            this.Voltage = frame.Voltage;
            this.Level = frame.Level;
            this.StateOfCharge = frame.StateOfCharge;
            this.DateTime = frame.DateTime;
            this.BootCount = frame.BootCount;
            // The checks run on the decoded values. Level and StateOfCharge come from 7-bit masks
            // (0..127), so raw values 101..127 fail here; for example, byte 0xE5 masks to 101.
            this.Voltage.ThrowIfOutOfBounds(nameof(this.Voltage), (ushort)0, (ushort)65535);
            this.Level.ThrowIfOutOfBounds(nameof(this.Level), (byte)0, (byte)100);
            this.StateOfCharge.ThrowIfOutOfBounds(nameof(this.StateOfCharge), (byte)0, (byte)100);
            this.DateTime.ThrowIfOutOfBounds(nameof(this.DateTime), (uint)0, (uint)4294967295);
            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte)0, (byte)15);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte StateOfCharge { get; }

        public uint DateTime { get; }

        public byte BootCount { get; }

        public bool TryGetStateOfCharge(out byte value)
        {
            value = this.StateOfCharge;
            return true;
        }

        /// <summary>
        /// Returns the raw uint from bytes 4..7 exactly as read, with no conversion to a date.
        /// </summary>
        public bool TryGetDateTime(out uint value)
        {
            value = this.DateTime;
            return true;
        }

        /// <summary>
        /// This record keeps time only as a raw uint, so the DateTimeOffset form reports
        /// unavailable and outputs default.
        /// </summary>
        public bool TryGetDateTime(out DateTimeOffset value)
        {
            value = default;
            return false;
        }

        /// <summary>
        /// Writes the layout FromBytes reads: voltage in bytes 0..1, level, state of charge,
        /// dateTime in bytes 4..7, boot count, and a last byte of 64. Values are written without
        /// masking, so a level of 200 decodes back as 72 (200 &amp; 127).
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, uint dateTime, byte bootCount)
        {
            var bytes = new List<byte>();

            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(stateOfCharge);
            bytes.AddRange(dateTime.ToBigEndianBytes(4));
            bytes.Add(bootCount);
            // 64 is binary 01000000, so (64 & 192) >> 6 is 1, the only record type FromBytes
            // accepts. Without this byte the output would not parse back.
            bytes.AddRange(64.ToBigEndianBytes(1));

            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Indexes are taken relative to the segment's Offset. Any field whose bytes lie past Count
        /// is set to 0 instead of being read.
        /// </summary>
        public static (ushort Voltage, byte Level, byte StateOfCharge, uint DateTime, byte BootCount) FromBytes(ArraySegment<byte> bytes)
        {
            var voltage = bytes.Count < 2 ? (ushort)0 : bytes.GetUInt16(0, true);
            var level = (byte)(bytes.Count < 3 ? 0 : (byte)((bytes.Array[bytes.Offset + 2] & 127)));
            var stateOfCharge = (byte)(bytes.Count < 4 ? 0 : (byte)((bytes.Array[bytes.Offset + 3] & 127)));
            var dateTime = bytes.Count < 8 ? (uint)0 : bytes.GetUInt32(4, true);
            // Only the low four bits are kept, so byte 0x3A gives a boot count of 10.
            var bootCount = (byte)(bytes.Count < 9 ? 0 : (byte)((bytes.Array[bytes.Offset + 8] & 15)));
            // The top two bits of byte 9 hold the record type. This read has no Count guard, so it
            // needs the array to reach Offset + 9. ArrayFromBytes ensures this by padding short
            // chunks.
            var recordType = (byte)((bytes.Array[bytes.Offset + 9] & 192) >> 6);

            // Types 0, 2 and 3 end decoding with PiccoloProtocolCommandException; for example,
            // byte 9 = 0x80 gives (128 & 192) >> 6 = 2.
            if (recordType != 1)
            {
                throw new PiccoloProtocolCommandException($"Unexpected recordType value");
            }

            return (voltage, level, stateOfCharge, dateTime, bootCount);
        }

        /// <summary>
        /// The result is sized by integer division, so 25 bytes at 10 per frame give 2 frames and
        /// the trailing 5 bytes are ignored. A numBytesPerFrame of 0 throws DivideByZeroException
        /// on that line. A chunk that fails to decode throws, and no array is returned.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1StartupV3Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1StartupV3Frame[bytes.Count / numBytesPerFrame];
            var len = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Stopping at a trailing partial chunk keeps len inside the array that the
                // division sized.
                if ((bytes.Count - i) < numBytesPerFrame)
                {
                    break;
                }

                ArraySegment<byte> frameBytes;

                // A chunk shorter than ten bytes is copied into a zeroed 10-byte array, so
                // FromBytes can index up to byte 9. Bytes past numBytesPerFrame read as zero.
                if (numBytesPerFrame < 10)
                {
                    var tmp = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, tmp, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(tmp);
                }
                else
                {
                    // Chunks of ten bytes or more are not copied. The segment views the caller's
                    // array, so later writes to that buffer show through GetBytes.
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                frames[len++] = new AfsReadBatteryUsageLogV1StartupV3Frame(frameBytes);
            }

            return frames;
        }

        /// <summary>
        /// Equality uses decoded values, not raw bytes. Level bytes 0x32 and 0xB2 both decode to
        /// 50, so two frames that differ only there compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            
            if (!(obj is AfsReadBatteryUsageLogV1StartupV3Frame other))
            {
                return false;
            }

            return Equals(this.Voltage, other.Voltage)
                   && Equals(this.Level, other.Level)
                   && Equals(this.StateOfCharge, other.StateOfCharge)
                   && Equals(this.DateTime, other.DateTime)
                   && Equals(this.BootCount, other.BootCount)
                   && Equals(this.RecordType, other.RecordType);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal frames hash equal. unchecked lets the
        /// multiplications wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode ^= this.Voltage.GetHashCode() * 397;
                hashCode ^= this.Level.GetHashCode() * 397;
                hashCode ^= this.StateOfCharge.GetHashCode() * 397;
                hashCode ^= this.DateTime.GetHashCode() * 397;
                hashCode ^= this.BootCount.GetHashCode() * 397;
                hashCode ^= this.RecordType.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(AfsReadBatteryUsageLogV1StartupV3Frame)}(");
            sb.Append($"Voltage: {this.Voltage}");
            sb.Append($", Level: {this.Level}");
            sb.Append($", StateOfCharge: {this.StateOfCharge}");
            sb.Append($", DateTime: {this.DateTime}");
            sb.Append($", BootCount: {this.BootCount}");
            sb.Append($", RecordType: {this.RecordType}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the segment the constructor received, not a ToBytes re-encoding. For short
        /// chunks from ArrayFromBytes, this is the zero-padded copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Each As method returns this for an interface this class satisfies and null for every
        /// other record type, so callers test for null instead of casting.
        /// </summary>
        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame()
        {
            return this;
        }

        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            return null;
        }

        /// <summary>
        /// Returns this, as the V4 and V4a startup frames also do, so code holding any of them can
        /// reach the shared startup fields.
        /// </summary>
        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame()
        {
            return this;
        }

        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame()
        {
            return null;
        }

        /// <summary>
        /// This is the exact segment passed to the constructor, and it may share storage with the
        /// caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
