/*
 * Decodes and encodes one ten-byte battery-usage log record of the shutdown kind. Its layout is
 * the plain shutdown layout with a state-of-charge byte added at offset 8. The constructor runs
 * FromBytes on a raw segment, keeps the segment for GetBytes and then range-checks every decoded
 * value. ToBytes writes the same layout from separate values and zero-pads it to ten bytes, while
 * ArrayFromBytes slices a buffer into fixed-size frames and builds one instance per whole frame.
 * Equality, hashing and ToString use the decoded fields, and of the As methods only
 * AsShutdownV2aFrame and AsShutdownBaseFrame return this instance.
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
    internal class AfsReadBatteryUsageLogV1ShutdownV2aFrame : IAfsReadBatteryUsageLogV1ShutdownV2aFrame
    {
        /// <summary>
        /// Holds the constructor's segment for GetBytes. Frames of ten bytes or more from
        /// ArrayFromBytes are views over the caller's array; shorter ones are a zero-padded copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        // ReSharper disable once UnusedMember.Local
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Shutdown;

        /// <summary>
        /// FromBytes throws on a wrong record-type field before any property is assigned. Otherwise
        /// the constructor copies the decoded tuple into the properties and validates them.
        /// </summary>
        public AfsReadBatteryUsageLogV1ShutdownV2aFrame(
            ArraySegment<byte> rawBytes)
        {
            var (voltage, level, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval, stateOfCharge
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
            StateOfCharge = stateOfCharge;

            // Sanity-check constraints
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), (UInt16) 0, (UInt16) 65535);
            // Level and the two streaming values can decode up to 127 through their 7-bit masks.
            // Interval's 6-bit field can hold 60 to 63, which is beyond the 59 limit.
            Level.ThrowIfOutOfBounds(nameof(Level), (byte) 0, (byte) 100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), (byte) 0, (byte) 100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), (byte) 0, (byte) 100);
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0, 48);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), (byte) 0, (byte) 15);
            Interval.ThrowIfOutOfBounds(nameof(Interval), (byte) 0, (byte) 59);
            // StateOfCharge is also read through a 7-bit mask, so values 101 to 127 can be decoded
            // but fall outside this 0 to 100 bound.
            StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), (byte) 0, (byte) 100);
        }

        public UInt16 Voltage { get; }

        public byte Level { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        public double AudioOutputPower { get; }

        public byte BootCount { get; }

        public ShutdownReasons ShutdownReason { get; }

        public byte Interval { get; }

        /// <summary>
        /// Decoded from byte 8, the one byte this layout adds to the plain shutdown record.
        /// </summary>
        public byte StateOfCharge { get; }

        /// <summary>
        /// Always returns true because this layout carries the byte. Code holding frames of mixed
        /// kinds can call this method instead of testing the concrete type.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = StateOfCharge;
            return true;
        }

        /// <summary>
        /// Writes the plain shutdown fields first, then stateOfCharge as one byte, then pads with
        /// zeros to ten bytes. No argument is range-checked here.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            ushort voltage,
            byte level,
            byte bleStreaming,
            byte nfmiStreaming,
            double audioOutputPower,
            byte bootCount,
            ShutdownReasons shutdownReason,
            byte interval,
            byte stateOfCharge)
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
                // Boot count fills the low nibble and the reason fills the high nibble, so boot
                // count 15 with reason value 1 gives 0x1F.
                tempMajorByte |= bootCount;
                tempMajorByte |= (byte) ((int) shutdownReason << 4);
                bytes.Add(tempMajorByte);
            }
            {
                // Interval
                byte tempInterval;
                tempInterval = 0;
                tempInterval |= interval;
                // The 0x80 bit sets the top two bits to binary 10, the only record-type value
                // FromBytes accepts. Interval 59 (0x3B) is written as 0xBB.
                tempInterval |= 0x80;
                bytes.Add(tempInterval);
            }
            // @StateOfCharge
            bytes.Add(stateOfCharge);
            // Shorter output is zero-filled to ten bytes. FromBytes reads nothing past byte 8, so
            // byte 9 only pads the frame.
            if (bytes.Count < 10)
                bytes.AddRange(new byte[10 - bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Reads each field at a fixed offset and substitutes zero when the segment's Count does
        /// not reach it. A nine-byte segment decodes fully, while an eight-byte segment yields
        /// StateOfCharge 0.
        /// </summary>
        public static (
            UInt16 Voltage,
            byte Level,
            byte BleStreaming,
            byte NfmiStreaming,
            double AudioOutputPower,
            byte BootCount,
            ShutdownReasons ShutdownReason,
            byte Interval,
            byte StateOfCharge
            ) FromBytes(ArraySegment<byte> bytes)
        {
            // ToBytes stores the voltage high byte first, so 4200 (0x1068) occupies bytes 0x10 and
            // 0x68.
            UInt16 voltage = bytes.Count < 2 ? (UInt16) 0 : bytes.GetUInt16(0, true);
            // Masking with 0x7f drops bit 7 of bytes 2 to 4, so 0xE4 decodes as 100.
            byte level = bytes.Count < 3 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 2] & 0x7f);
            byte bleStreaming = bytes.Count < 4 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 3] & 0x7f);
            byte nfmiStreaming = bytes.Count < 5 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 4] & 0x7f);
            // Uses the same fixed-point arguments as ToBytes, so both sides agree on how byte 5
            // maps to the 0 to 48 range.
            double audioOutputPower = bytes.Count < 6
                ? 0
                : bytes.GetDoubleFromFixedPointBytes(5, 0, 48, false, 6, 2);
            byte bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 0x0f);
            // Byte 6's high nibble becomes ShutdownReason through a plain enum cast, so a nibble
            // value with no named member still produces a ShutdownReasons value.
            var shutdownReason = (ShutdownReasons) (bytes.Count < 7
                ? 0
                : (bytes.Array[bytes.Offset + 6] & 0xf0) >> 4);
            // Interval keeps the low six bits of byte 7. The top two bits, checked next, must read
            // 2.
            byte interval = bytes.Count < 8 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 7] & 0x3f);

            // Confirm the record type is valid
            if (((bytes.Array[bytes.Offset + 7] & 0xc0) >> 6) != 2)
                throw new PiccoloProtocolCommandException("Unexpected recordType value");
            // This byte is read only after the record-type check, so a frame with a wrong type
            // throws before it is examined. Bit 7 is masked off here, as it is for Level.
            byte stateOfCharge = bytes.Count < 9 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 8] & 0x7f);

            return (
                voltage,
                level,
                bleStreaming,
                nfmiStreaming,
                audioOutputPower,
                bootCount,
                shutdownReason,
                interval,
                stateOfCharge
            );
        }

        /// <summary>
        /// Builds one V2a frame per whole block of numBytesPerFrame bytes. For example, 25 bytes at
        /// 10 per frame give two frames, and the length check inside the loop skips the remaining 5
        /// bytes.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1ShutdownV2aFrame[] ArrayFromBytes(
            ArraySegment<byte> bytes,
            ushort numBytesPerFrame)
        {
            var batteryUsageLogSegments = new AfsReadBatteryUsageLogV1ShutdownV2aFrame[bytes.Count / numBytesPerFrame];
            int arrayIndex = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Sanity check to make sure not to read past the end of the array
                if (bytes.Count - i < numBytesPerFrame)
                    break;

                // Expand the available bytes to the full segment size if needed
                ArraySegment<byte> activityLogSegmentBytes;
                // A frame under ten bytes is copied into a zero-filled ten-byte array, so offset 8
                // exists. Frames of ten bytes or more share the input array.
                if (numBytesPerFrame < 10)
                {
                    var activityLogSegment = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, activityLogSegment, 0, numBytesPerFrame);
                    activityLogSegmentBytes = new ArraySegment<byte>(activityLogSegment);
                }
                else
                {
                    activityLogSegmentBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                // Add the parsed segment to the collection
                batteryUsageLogSegments[arrayIndex++] = new AfsReadBatteryUsageLogV1ShutdownV2aFrame(
                    activityLogSegmentBytes);
            }

            // Holds one entry per whole frame. Constructor exceptions are not caught, so the first
            // failing frame ends the call.
            return batteryUsageLogSegments;
        }

        /// <summary>
        /// Compares every decoded property, including StateOfCharge and RecordType. A plain
        /// shutdown frame never equals a V2a frame because the type test fails.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is AfsReadBatteryUsageLogV1ShutdownV2aFrame other))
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
                Equals(RecordType, other.RecordType) &&
                Equals(StateOfCharge, other.StateOfCharge);
        }

        /// <summary>
        /// XORs each field's hash times 397 over the same fields that Equals uses, so equal frames
        /// always produce equal hashes.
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
                hash = hash ^ (StateOfCharge.GetHashCode() * 397);

                return hash;
            }
        }

        /// <summary>
        /// Appends StateOfCharge last, after RecordType, in the same order that Equals compares
        /// them.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadBatteryUsageLogV1ShutdownV2aFrame(");
            sb.Append($"Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", BleStreaming: {BleStreaming}");
            sb.Append($", NfmiStreaming: {NfmiStreaming}");
            sb.Append($", AudioOutputPower: {AudioOutputPower}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ShutdownReason: {ShutdownReason}");
            sb.Append($", Interval: {Interval}");
            sb.Append($", RecordType: {RecordType}");
            sb.Append($", StateOfCharge: {StateOfCharge}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// ArraySegment&lt;byte&gt; implements IReadOnlyList&lt;byte&gt;, so the stored segment is
        /// returned without copying any bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Only this method and AsShutdownBaseFrame return the instance; every other As method,
        /// including AsShutdownFrame, returns null.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame()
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

        /// <summary>
        /// Returns null even though bytes 0 to 7 follow the plain shutdown layout. Callers that
        /// accept either shutdown layout should go through AsShutdownBaseFrame, which both classes
        /// answer with this instance.
        /// </summary>
        public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame()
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
