/*
 * Decodes and encodes one eight-byte battery-usage log record of the shutdown kind, and exposes
 * its fields as read-only properties. The constructor runs FromBytes on a raw segment, keeps that
 * segment for GetBytes, and then range-checks the decoded values. ToBytes builds the same layout
 * from separate values and sets the record-type bits that FromBytes requires. ArrayFromBytes cuts
 * a buffer into fixed-size frames and builds one instance per whole frame. Equality, hashing and
 * text output use the decoded fields rather than the raw bytes, and the As methods let callers
 * learn the record kind by getting back either this instance or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Constructs a command, encoding the provided parameters
    /// into the format required for transmission.
    /// </summary>
    /// <remarks>
    /// WARNING: Generated code. Changes will be lost if this code is regenerated.
    /// </remarks>
    internal class AfsReadBatteryUsageLogV1ShutdownFrame : IAfsReadBatteryUsageLogV1ShutdownFrame
    {
        /// <summary>
        /// The segment the instance was built from, returned unchanged by GetBytes. When
        /// ArrayFromBytes passes frames of eight bytes or more, this is a view over the caller's
        /// array and shares its storage rather than holding a copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        // ReSharper disable once UnusedMember.Local
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Shutdown;

        /// <summary>
        /// Decoding comes first, so a wrong record-type field makes FromBytes throw before any
        /// property is set. The bound checks then run on the assigned properties.
        /// </summary>
        public AfsReadBatteryUsageLogV1ShutdownFrame(
            ArraySegment<byte> rawBytes)
        {
            var (voltage, level, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval
                ) = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            Voltage = voltage;
            Level = level;
            BleStreaming = bleStreaming;
            NfmiStreaming = nfmiStreaming;
            AudioOutputPower = audioOutputPower;
            BootCount = bootCount;
            ShutdownReason = shutdownReason;
            Interval = interval;

            // Sanity-check constraints
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), (UInt16) 0, (UInt16) 65535);
            // The 7-bit masks in FromBytes let Level, BleStreaming and NfmiStreaming reach 127,
            // and Interval's 6-bit mask lets it reach 63, so these bounds narrow them further.
            // BootCount's 4-bit nibble can never exceed 15.
            Level.ThrowIfOutOfBounds(nameof(Level), (byte) 0, (byte) 100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), (byte) 0, (byte) 100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), (byte) 0, (byte) 100);
            // This is the same 0 to 48 range that ToBytes and FromBytes pass to the fixed-point
            // helpers.
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0, 48);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), (byte) 0, (byte) 15);
            Interval.ThrowIfOutOfBounds(nameof(Interval), (byte) 0, (byte) 59);
        }

        public UInt16 Voltage { get; }

        public byte Level { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        /// <summary>
        /// Decoded from byte 5 by the fixed-point helper. FromBytes reads the next field from byte
        /// 6.
        /// </summary>
        public double AudioOutputPower { get; }

        /// <summary>
        /// The low nibble of byte 6, which it shares with ShutdownReason in the high nibble.
        /// </summary>
        public byte BootCount { get; }

        public ShutdownReasons ShutdownReason { get; }

        /// <summary>
        /// The low six bits of byte 7; the top two bits of that byte carry the record type.
        /// </summary>
        public byte Interval { get; }

        /// <summary>
        /// This layout has no state-of-charge byte, so the method reports false with zero. The V2a
        /// shutdown frame returns true with its decoded value.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// Writes the layout FromBytes reads: voltage big-endian in bytes 0 and 1, then level, BLE
        /// and NFMI at bytes 2 to 4, fixed-point power from byte 5, the boot-count and reason
        /// nibbles, and interval plus record-type bits. No argument is range-checked here.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            ushort voltage,
            byte level,
            byte bleStreaming,
            byte nfmiStreaming,
            double audioOutputPower,
            byte bootCount,
            ShutdownReasons shutdownReason,
            byte interval)
        {
            var bytes = new List<byte>();
            // @Voltage
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            // @Level
            bytes.Add(level);
            // @BleStreaming
            bytes.Add(bleStreaming);
            // @NfmiStreaming
            bytes.Add(nfmiStreaming);
            // @AudioOutputPower
            bytes.AddRange(audioOutputPower.ToFixedPointBytes(0, 48, false, 6, 2));
            {
                // @BootCount
                // @ShutdownReason
                byte tempMajorByte = 0;
                // BootCount goes into the low nibble and the reason is shifted into the high
                // nibble. For example, boot count 3 with reason value 2 gives 0x23.
                tempMajorByte |= bootCount;
                tempMajorByte |= (byte) ((int) shutdownReason << 4);
                bytes.Add(tempMajorByte);
            }
            {
                // Interval
                byte tempInterval;
                tempInterval = 0;
                tempInterval |= interval;
                // Bit 7 makes the top two bits binary 10, the record-type value 2 that FromBytes
                // insists on. Interval 30 (0x1E) becomes 0x9E, which decodes back to interval 30
                // and type 2.
                tempInterval |= 0x80;
                bytes.Add(tempInterval);
            }
            // Zero bytes are appended so the result is at least eight bytes long, the frame size
            // that ArrayFromBytes pads short frames to.
            if (bytes.Count < 8)
                bytes.AddRange(new byte[8 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Reads each field at a fixed offset from the segment start. Any field whose bytes lie
        /// past the segment's Count decodes as zero.
        /// </summary>
        public static (
            UInt16 Voltage,
            byte Level,
            byte BleStreaming,
            byte NfmiStreaming,
            double AudioOutputPower,
            byte BootCount,
            ShutdownReasons ShutdownReason,
            byte Interval
            ) FromBytes(ArraySegment<byte> bytes)
        {
            // ToBytes writes the voltage high byte first, so 3700 (0x0E74) is stored as 0x0E and
            // then 0x74.
            UInt16 voltage = bytes.Count < 2 ? (UInt16) 0 : bytes.GetUInt16(0, true);
            // Only the low seven bits of bytes 2 to 4 are kept, so a set top bit in the input is
            // dropped.
            byte level = bytes.Count < 3 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 2] & 0x7f);
            byte bleStreaming = bytes.Count < 4 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 3] & 0x7f);
            byte nfmiStreaming = bytes.Count < 5 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 4] & 0x7f);
            // Byte 5 holds AudioOutputPower as a fixed-point value, using the same arguments as
            // ToBytes.
            double audioOutputPower = bytes.Count < 6
                ? 0
                : bytes.GetDoubleFromFixedPointBytes(5, 0, 48, false, 6, 2);
            // Byte 6 splits into BootCount in the low nibble and ShutdownReason in the high
            // nibble, so 0x23 decodes as boot count 3 and reason value 2.
            byte bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 0x0f);
            var shutdownReason = (ShutdownReasons) (bytes.Count < 7
                ? 0
                : (bytes.Array[bytes.Offset + 6] & 0xf0) >> 4);
            // Byte 7 holds Interval in its low six bits and the record type in its top two. The
            // check below throws PiccoloProtocolCommandException unless the top bits equal 2, the
            // pattern ToBytes sets with 0x80.
            byte interval = bytes.Count < 8 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 7] & 0x3f);

            // Confirm the record type is valid
            if (((bytes.Array[bytes.Offset + 7] & 0xc0) >> 6) != 2)
                throw new PiccoloProtocolCommandException("Unexpected recordType value");

            return (
                voltage,
                level,
                bleStreaming,
                nfmiStreaming,
                audioOutputPower,
                bootCount,
                shutdownReason,
                interval
            );
        }

        /// <summary>
        /// Splits a buffer into consecutive frames of numBytesPerFrame bytes and builds one frame
        /// from each. The result length is Count divided by the frame size, so 20 bytes at 8 per
        /// frame give two frames and the last 4 bytes are ignored.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1ShutdownFrame[] ArrayFromBytes(
            ArraySegment<byte> bytes,
            ushort numBytesPerFrame)
        {
            var batteryUsageLogSegments = new AfsReadBatteryUsageLogV1ShutdownFrame[bytes.Count / numBytesPerFrame];
            int arrayIndex = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Sanity check to make sure not to read past the end of the array
                if (bytes.Count - i < numBytesPerFrame)
                    break;

                // Expand the available bytes to the full segment size if needed
                ArraySegment<byte> activityLogSegmentBytes;
                // A frame shorter than eight bytes is copied into a zero-filled eight-byte buffer,
                // so the fixed offsets in FromBytes stay inside it. Longer frames are used in
                // place, without copying.
                if (numBytesPerFrame < 8)
                {
                    var activityLogSegment = new byte[8];
                    Array.Copy(bytes.Array, bytes.Offset + i, activityLogSegment, 0, numBytesPerFrame);
                    activityLogSegmentBytes = new ArraySegment<byte>(activityLogSegment);
                }
                else
                {
                    activityLogSegmentBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                // Add the parsed segment to the collection
                batteryUsageLogSegments[arrayIndex++] = new AfsReadBatteryUsageLogV1ShutdownFrame(
                    activityLogSegmentBytes);
            }

            // No exception is caught in the loop, so the first frame whose constructor throws ends
            // the whole call.
            return batteryUsageLogSegments;
        }

        /// <summary>
        /// Two frames are equal when every decoded field and RecordType match. The raw bytes are
        /// not compared, so inputs that differ only in masked-off bits count as equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is AfsReadBatteryUsageLogV1ShutdownFrame other))
                return false;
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
        /// Combines exactly the fields that Equals compares, which keeps the two consistent. Every
        /// term uses the same multiplier, so swapping the values of two fields of the same type
        /// leaves the hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 0;
                hash = hash ^ (Voltage.GetHashCode() * 397);
                hash = hash ^ (Level.GetHashCode() * 397);
                hash = hash ^ (BleStreaming.GetHashCode() * 397);
                hash = hash ^ (NfmiStreaming.GetHashCode() * 397);
                hash = hash ^ (AudioOutputPower.GetHashCode() * 397);
                hash = hash ^ (BootCount.GetHashCode() * 397);
                hash = hash ^ (ShutdownReason.GetHashCode() * 397);
                hash = hash ^ (Interval.GetHashCode() * 397);
                hash = hash ^ (RecordType.GetHashCode() * 397);

                return hash;
            }
        }

        /// <summary>
        /// Lists the decoded fields and RecordType in declaration order, without the raw bytes.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadBatteryUsageLogV1ShutdownFrame(");
            sb.Append($"Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", BleStreaming: {BleStreaming}");
            sb.Append($", NfmiStreaming: {NfmiStreaming}");
            sb.Append($", AudioOutputPower: {AudioOutputPower}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ShutdownReason: {ShutdownReason}");
            sb.Append($", Interval: {Interval}");
            sb.Append($", RecordType: {RecordType}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the constructor's segment as it was given. That includes any bytes past offset 7
        /// in a longer frame, or the zero padding added by ArrayFromBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This instance answers only to AsShutdownFrame and AsShutdownBaseFrame. Every other As
        /// method below returns null, so callers can identify a frame's kind by checking for null.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame()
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

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            return null;
        }

        /// <summary>
        /// Returns this, as the V2a shutdown frame also does, so code that handles both shutdown
        /// layouts through the base interface accepts this frame.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame()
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
