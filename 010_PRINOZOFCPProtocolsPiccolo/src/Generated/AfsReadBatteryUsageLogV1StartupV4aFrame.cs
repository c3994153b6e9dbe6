/*
 * Decodes and encodes a ten-byte startup record that, unlike the V3 and V4 frames, turns its time
 * field into a DateTimeOffset counted in seconds from DateTimeElementDefinition.UtcEpoch. It also
 * splits byte 8 into a boot count (low nibble) and a startup reason (high nibble). FromBytes and
 * ToBytes mirror each other, and they share offsets and the record type 1 check in byte 9. The
 * constructor decodes, bounds-checks and keeps the raw segment. ArrayFromBytes slices buffers of
 * back-to-back records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1StartupV4aFrame : IAfsReadBatteryUsageLogV1StartupV4aFrame
    {
        /// <summary>
        /// Fixed for every instance, because FromBytes rejects any record type other than 1.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Startup;

        public AfsReadBatteryUsageLogV1StartupV4aFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes runs first, so a wrong record type throws before any property is set.
            var frame = FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            this.Voltage = frame.Voltage;
            this.Level = frame.Level;
            this.StateOfCharge = frame.StateOfCharge;
            this.DateTime = frame.DateTime;
            this.BootCount = frame.BootCount;
            this.StartupReason = frame.StartupReason;
            this.Voltage.ThrowIfOutOfBounds(nameof(this.Voltage), (ushort)0, (ushort)65535);
            // Level and StateOfCharge decode through 7-bit masks, so values 101..127 reach this
            // check and fail; for example, byte 0x7F gives 127.
            this.Level.ThrowIfOutOfBounds(nameof(this.Level), (byte)0, (byte)100);
            this.StateOfCharge.ThrowIfOutOfBounds(nameof(this.StateOfCharge), (byte)0, (byte)100);
            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte)0, (byte)15);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte StateOfCharge { get; }

        public DateTimeOffset DateTime { get; }

        public byte BootCount { get; }

        public StartupReasons StartupReason { get; }

        public bool TryGetStateOfCharge(out byte value)
        {
            value = this.StateOfCharge;
            return true;
        }

        /// <summary>
        /// This version stores no raw uint time, so the result is false and the output is 0.
        /// </summary>
        public bool TryGetDateTime(out uint value)
        {
            value = 0u;
            return false;
        }

        /// <summary>
        /// Returns the time already converted from seconds since UtcEpoch.
        /// </summary>
        public bool TryGetDateTime(out DateTimeOffset value)
        {
            value = this.DateTime;
            return true;
        }

        /// <summary>
        /// Writes the layout FromBytes reads: voltage in bytes 0..1, level, state of charge,
        /// seconds since UtcEpoch in bytes 4..7, the packed boot count and startup reason byte, and
        /// 64. The input is not masked.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, DateTimeOffset dateTime, byte bootCount, StartupReasons startupReason)
        {
            var bytes = new List<byte>();

            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(stateOfCharge);

            var utcEpoch = Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch;
            // TotalSeconds is a double, and the cast drops the fraction, so a time 90.7 seconds
            // after UtcEpoch is written as 90. It decodes back as 90 seconds, losing sub-second
            // parts.
            var dt = (uint)dateTime.Subtract(utcEpoch).TotalSeconds;
            bytes.AddRange(dt.ToBigEndianBytes(4));

            // Boot count fills the low nibble and the startup reason the high one. Boot count 3
            // with reason 2 packs to 0x23. A boot count above 15 spills into the reason bits, so
            // callers keep it within 0..15.
            byte tmpByte = 0;
            tmpByte |= bootCount;
            tmpByte |= (byte)(((byte)startupReason) << 4);
            bytes.Add(tmpByte);

            // (64 & 192) >> 6 = 1, the record type FromBytes requires.
            bytes.AddRange(64.ToBigEndianBytes(1));

            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Reads fixed offsets from the segment's Offset. Fields past Count fall back to defaults,
        /// and byte 9 is always read.
        /// </summary>
        public static (ushort Voltage, byte Level, byte StateOfCharge, DateTimeOffset DateTime, byte BootCount, StartupReasons StartupReason) FromBytes(ArraySegment<byte> bytes)
        {
            var voltage = bytes.Count < 2 ? (ushort)0 : bytes.GetUInt16(0, true);
            var level = (byte)(bytes.Count < 3 ? 0 : (byte)((bytes.Array[bytes.Offset + 2] & 127)));
            var stateOfCharge = (byte)(bytes.Count < 4 ? 0 : (byte)((bytes.Array[bytes.Offset + 3] & 127)));
            // A segment under eight bytes gives DateTimeOffset.MinValue, not UtcEpoch, so a
            // missing time differs from a stored 0. A stored 90 becomes UtcEpoch plus 90 seconds.
            var dateTime = bytes.Count < 8 ? DateTimeOffset.MinValue : Common.Parameters.LogicalDefinitions.DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(4, true));
            var bootCount = (byte)(bytes.Count < 9 ? 0 : (byte)((bytes.Array[bytes.Offset + 8] & 15)));
            // Takes the high nibble of byte 8, so byte 0x23 gives reason 2 while the line above
            // gives boot count 3. The enum cast does not check that the number is a defined
            // StartupReasons member.
            var startUpReason = (StartupReasons)(bytes.Count < 9 ? 0 : (byte)((bytes.Array[bytes.Offset + 8] & 240) >> 4));
            // This read has no Count guard, so the array must reach Offset + 9. ArrayFromBytes
            // pads short chunks for that.
            var recordType = (byte)((bytes.Array[bytes.Offset + 9] & 192) >> 6);

            // Record types 0, 2 and 3 throw PiccoloProtocolCommandException; for example, byte 9 =
            // 0x00 gives 0.
            if (recordType != 1)
            {
                throw new PiccoloProtocolCommandException($"Unexpected recordType value");
            }

            return (voltage, level, stateOfCharge, dateTime, bootCount, startUpReason);
        }

        /// <summary>
        /// The array is sized by integer division, so 25 bytes at 10 per frame give 2 frames. A
        /// zero frame size throws DivideByZeroException, and a chunk that fails to decode aborts
        /// the whole call.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1StartupV4aFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1StartupV4aFrame[bytes.Count / numBytesPerFrame];
            var len = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if ((bytes.Count - i) < numBytesPerFrame)
                {
                    break;
                }

                ArraySegment<byte> frameBytes;

                // Chunks under ten bytes are copied into a zeroed 10-byte array so FromBytes can
                // address byte 9. Missing positions read as zero.
                if (numBytesPerFrame < 10)
                {
                    var tmp = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, tmp, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(tmp);
                }
                else
                {
                    // Full-size chunks reference the caller's array directly, with no copy.
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                frames[len++] = new AfsReadBatteryUsageLogV1StartupV4aFrame(frameBytes);
            }

            return frames;
        }

        /// <summary>
        /// Compares decoded values, including StartupReason. Raw bytes beyond what the masks keep
        /// do not affect the result.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            
            if (!(obj is AfsReadBatteryUsageLogV1StartupV4aFrame other))
            {
                return false;
            }
            
            return Equals(this.Voltage, other.Voltage)
                   && Equals(this.Level, other.Level)
                   && Equals(this.StateOfCharge, other.StateOfCharge)
                   && Equals(this.DateTime, other.DateTime)
                   && Equals(this.BootCount, other.BootCount)
                   && Equals(this.StartupReason, other.StartupReason)
                   && Equals(this.RecordType, other.RecordType);
        }

        /// <summary>
        /// Hashes the same seven values Equals compares, so equal frames hash equal. unchecked lets
        /// the products wrap.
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
                hashCode ^= this.StartupReason.GetHashCode() * 397;
                hashCode ^= this.RecordType.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <summary>
        /// DateTime prints through DateTimeOffset's own formatting, and StartupReason prints by
        /// enum name when one is defined.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(AfsReadBatteryUsageLogV1StartupV4aFrame)}(");
            sb.Append($"Voltage: {this.Voltage}");
            sb.Append($", Level: {this.Level}");
            sb.Append($", StateOfCharge: {this.StateOfCharge}");
            sb.Append($", DateTime: {this.DateTime}");
            sb.Append($", BootCount: {this.BootCount}");
            sb.Append($", StartupReason: {this.StartupReason}");
            sb.Append($", RecordType: {this.RecordType}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the segment given to the constructor, which is the padded copy for short chunks
        /// from ArrayFromBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This accessor and AsStartupBaseFrame return this; the others return null, letting
        /// callers branch on record kind by a null test.
        /// </summary>
        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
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

        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            return null;
        }

        /// <summary>
        /// Returns this, as the V3 and V4 startup frames do.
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
        /// The constructor's input segment, which may share the caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
