/*
 * Decodes and encodes one 10-byte timestamp record of the battery usage log. The constructor runs
 * FromBytes on the segment, copies the unpacked fields into read-only properties, range-checks
 * them and keeps the segment so GetBytes can hand back the bytes the frame was built from.
 * ArrayFromBytes cuts a buffer into fixed-size frames, padding short ones, and builds one instance
 * per full frame. ToBytes packs field values into the same layout in the other direction.
 * FromBytes throws PiccoloProtocolCommandException when the top two bits of byte 9 do not name the
 * Timestamp record type, so constructing from another record type fails.
 */
#pragma warning disable CS0108

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters.LogicalDefinitions;

    /// <summary>
    /// AfsReadBatteryUsageLogV1TimestampFrame Data Implementation
    /// </summary>
    internal class AfsReadBatteryUsageLogV1TimestampFrame :
        IAfsReadBatteryUsageLogV1TimestampFrame
    {
        /// <summary>
        /// The segment the frame was built from. It is held as a view, not copied, so GetBytes
        /// shows any later change to the underlying array.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// RecordType enumerator instance.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Timestamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="AfsReadBatteryUsageLogV1TimestampFrame" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw array of bytes to unpack.</param>
        public AfsReadBatteryUsageLogV1TimestampFrame(ArraySegment<byte> rawBytes)
        {
            // Unpacking runs before any assignment, so a wrong record type throws before the
            // object holds any state.
            var unpacked = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Voltage = unpacked.Voltage;
            Level = unpacked.Level;
            StateOfCharge = unpacked.StateOfCharge;
            DateTime = unpacked.DateTime;
            BootCount = unpacked.BootCount;
            TimestampReason = unpacked.TimestampReason;
            Interval = unpacked.Interval;
            // These checks run on values that are already masked. Level and StateOfCharge keep 7
            // bits (0 to 127) but are checked against 0 to 100 (0x64), and Interval keeps 6 bits
            // (0 to 63) but is checked against 0 to 59 (0x3B). The Voltage and BootCount bounds
            // span the full range their width or mask allows.
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), 0x0000, 0xFFFF);
            Level.ThrowIfOutOfBounds(nameof(Level), 0x00, 0x64);
            StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), 0x00, 0x64);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0x00, 0x0F);
            Interval.ThrowIfOutOfBounds(nameof(Interval), 0x00, 0x3B);
        }

        /// <summary>
        /// Voltage property.
        /// </summary>
        public ushort Voltage { get; }

        /// <summary>
        /// Level property.
        /// </summary>
        public byte Level { get; }

        /// <summary>
        /// StateOfCharge property.
        /// </summary>
        public byte StateOfCharge { get; }

        /// <summary>
        /// DateTime property.
        /// </summary>
        public DateTimeOffset DateTime { get; }

        /// <summary>
        /// BootCount property.
        /// </summary>
        public byte BootCount { get; }

        /// <summary>
        /// TimestampReason property.
        /// </summary>
        public TimestampReasons TimestampReason { get; }

        /// <summary>
        /// Interval property.
        /// </summary>
        public byte Interval { get; }

        /// <summary>
        /// ToBytes Voltage, Level, StateOfCharge, DateTime, BootCount, TimestampReason, Interval
        /// </summary>
        /// <returns><see cref="byte" /> serialized data.</returns>
        public static IReadOnlyList<byte> ToBytes(
            ushort voltage,
            byte level,
            byte stateOfCharge,
            DateTimeOffset dateTime,
            byte bootCount,
            TimestampReasons timestampReason,
            byte interval)
        {
            // Layout: bytes 0-1 hold voltage big-endian, byte 2 level, byte 3 state of charge,
            // bytes 4-7 whole seconds since DateTimeElementDefinition.UtcEpoch big-endian, byte 8
            // boot count in the low nibble and reason in the high nibble, byte 9 interval in the
            // low six bits with the record-type bits above.
            var preRangeChecks = new List<byte>();
            preRangeChecks.AddRange(voltage.ToBigEndianBytes(2));
            preRangeChecks.Add(level);
            preRangeChecks.Add(stateOfCharge);
            // The uint cast truncates TotalSeconds, so fractions are lost: 90.7 seconds after the
            // epoch encodes as 00 00 00 5A and reads back as 90 seconds.
            preRangeChecks.AddRange(((uint)
                dateTime.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            byte tmp = 0x00;
            tmp |= bootCount;
            // Example: boot count 3 with a reason whose value is 2 gives 0x03 | 0x20 = 0x23.
            tmp |= (byte)((byte)timestampReason << 4);
            preRangeChecks.Add(tmp);
            tmp = 0x00;
            tmp |= interval;
            // 0xC0 sets both top bits of byte 9, which FromBytes reads back as the record type;
            // interval 30 becomes 0x1E | 0xC0 = 0xDE.
            tmp |= 0xC0;
            preRangeChecks.Add(tmp);
            // Pads with zeros up to the fixed frame length of 10 bytes.
            if (preRangeChecks.Count < 10)
            {
                preRangeChecks.AddRange(new byte[10 - preRangeChecks.Count]);
            }

            return preRangeChecks;
        }

        /// <summary>
        /// FromBytes Voltage, Level, StateOfCharge, DateTime, BootCount, TimestampReason, Interval
        /// </summary>
        /// <returns>The unpacked field values.</returns>
        public static (ushort Voltage, byte Level, byte StateOfCharge, DateTimeOffset DateTime, byte BootCount, TimestampReasons TimestampReason, byte Interval) FromBytes(ArraySegment<byte> bytes)
        {
            // Each field falls back to a default when the segment ends before it. A 9-byte segment
            // yields interval 0, and a segment shorter than 8 bytes yields DateTimeOffset.MinValue
            // instead of an epoch-relative time.
            var voltage = bytes.Count < 0x02 ? default(ushort) : bytes.GetUInt16(0);
            // The top bit of bytes 2 and 3 is masked off, so 0xE4 reads as level 100.
            var level = bytes.Count < 0x03 ? default(byte) : (byte)(bytes.Array[bytes.Offset + 0x02] & 0x7F);
            var stateOfCharge = bytes.Count < 0x04 ? default(byte) : (byte)(bytes.Array[bytes.Offset + 0x03] & 0x7F);
            var dateTime = bytes.Count < 0x08 ? DateTimeOffset.MinValue : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(4));
            var bootCount = bytes.Count < 0x09 ? default(byte) : (byte)(bytes.Array[bytes.Offset + 0x08] & 0x0F);
            // Byte 8 holds two fields: 0x23 gives boot count 3 from the low nibble and reason
            // value 2 from the high nibble.
            var timestampReason = bytes.Count < 0x09 ? default(TimestampReasons) : (TimestampReasons)((bytes.Array[bytes.Offset + 0x08] & 0xF0) >> 0x04);
            var interval = bytes.Count < 0x0A ? default(byte) : (byte)(bytes.Array[bytes.Offset + 0x09] & 0x3F);
            // The top two bits of byte 9 select the record type, and any value other than
            // Timestamp aborts the unpack.
            var child_recordType = (BatteryLogRecordTypes)((bytes.Array[bytes.Offset + 0x09] & 0xC0) >> 0x06);
            if (child_recordType != BatteryLogRecordTypes.Timestamp)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected recordType value");
            }

            return (voltage, level, stateOfCharge, dateTime, bootCount, timestampReason, interval);
        }

        /// <summary>
        /// Convert an array of bytes to an array of frames.
        /// </summary>
        /// <param name="bytes">The bytes to convert.</param>
        /// <param name="numBytesPerFrame">The expected length of this data structure.</param>
        /// <returns>The unpacked frames.</returns>
        public static IAfsReadBatteryUsageLogV1TimestampFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // Integer division drops a trailing partial frame. With 25 bytes at 10 per frame,
            // count is 2 and the loop stops at i = 20, where only 5 bytes remain. A
            // numBytesPerFrame of 0 throws DivideByZeroException here.
            var count = bytes.Count / numBytesPerFrame;
            var result = new AfsReadBatteryUsageLogV1TimestampFrame[count];
            var x = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break; // no more full frames
                }

                ArraySegment<byte> input;
                // A frame shorter than 10 bytes is copied into a zeroed 10-byte buffer. Fields
                // past the frame's end, including byte 9, then read as zero, and GetBytes on that
                // frame returns the 10-byte copy rather than the caller's bytes.
                if (numBytesPerFrame < 10)
                {
                    var padded = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, padded, 0, numBytesPerFrame);
                    input = new(padded);
                }
                else
                {
                    // A frame of 10 bytes or more is wrapped without copying. Bytes past the tenth
                    // are ignored by FromBytes but still returned by GetBytes.
                    input = new(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                // x stays below count because the loop breaks before any partial frame.
                result[x++] = new AfsReadBatteryUsageLogV1TimestampFrame(input);
            }

            return result;
        }

        /// <see cref="object.Equals(object)" />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Only this concrete class can compare equal; another implementation of the interface
            // with identical values does not.
            if (!(obj is AfsReadBatteryUsageLogV1TimestampFrame other))
            {
                return false;
            }

            // RecordType is fixed at Timestamp for every instance, so its comparison never decides
            // the result.
            return Equals(Voltage, other.Voltage)
                   && Equals(Level, other.Level)
                   && Equals(StateOfCharge, other.StateOfCharge)
                   && Equals(DateTime, other.DateTime)
                   && Equals(BootCount, other.BootCount)
                   && Equals(TimestampReason, other.TimestampReason)
                   && Equals(Interval, other.Interval)
                   && Equals(RecordType, other.RecordType)
                   ;
        }

        /// <see cref="object.GetHashCode" />
        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap instead of throwing under checked
            // compilation.
            unchecked
            {
                var code = 0;
                // Every field uses the same multiplier 397, so the result does not depend on field
                // order.
                code = code ^ (Voltage.GetHashCode() * 397);
                code = code ^ (Level.GetHashCode() * 397);
                code = code ^ (StateOfCharge.GetHashCode() * 397);
                code = code ^ (DateTime.GetHashCode() * 397);
                code = code ^ (BootCount.GetHashCode() * 397);
                code = code ^ (TimestampReason.GetHashCode() * 397);
                code = code ^ (Interval.GetHashCode() * 397);
                code = code ^ (RecordType.GetHashCode() * 397);
                return code;
            }
        }

        /// <see cref="object.ToString" />
        public override string ToString()
        {
            // Lists every property in declaration order, with RecordType last.
            var sb = new StringBuilder("AfsReadBatteryUsageLogV1TimestampFrame(");
            sb.Append($"Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", StateOfCharge: {StateOfCharge}");
            sb.Append($", DateTime: {DateTime}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", TimestampReason: {TimestampReason}");
            sb.Append($", Interval: {Interval}");
            sb.Append($", RecordType: {RecordType}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Get the bytes corresponding to this frame.
        /// </summary>
        /// <returns>The byte representation.</returns>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => this;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => null;

        /// <inheritdoc />
        public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => this;

        // requested frame type IAfsReadBatteryUsageLogV1DefaultFrame not implemented by this class:
        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => null;

        // requested frame type IAfsReadBatteryUsageLogV1PeriodicFrame not implemented by this class:
        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => null;

        // requested frame type IAfsReadBatteryUsageLogV1ShutdownFrame not implemented by this class:
        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => null;

        // requested frame type IAfsReadBatteryUsageLogV1StartupFrame not implemented by this class:
        public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => null;
    }
}
#pragma warning restore CS0108
