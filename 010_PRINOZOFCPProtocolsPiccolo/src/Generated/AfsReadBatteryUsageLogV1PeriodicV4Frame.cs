/*
 * Turns one 10-byte record into a read-only object and back again. The constructor runs FromBytes
 * over the raw segment, copies the seven decoded values into get-only properties, then
 * range-checks each one, so a constructor that returns holds only values inside those bounds.
 * ArrayFromBytes cuts a longer buffer into equal frames and passes each to the constructor, first
 * padding any frame shorter than ten bytes with zeros. ToBytes writes the fields in the order
 * FromBytes reads them. Of the As* accessors, only AsPeriodicV4Frame and AsPeriodicBaseFrame
 * return this and the rest return null, so callers can branch on the record kind without casting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Instances cannot change after construction, and GetBytes hands back the segment that was
    /// decoded rather than a fresh encoding.
    /// </summary>
    internal class AfsReadBatteryUsageLogV1PeriodicV4Frame : IAfsReadBatteryUsageLogV1PeriodicV4Frame
    {
        /// <summary>
        /// Decoding runs before any check, so set top bits in byte 9 throw
        /// PiccoloProtocolCommandException from FromBytes before the range checks below are
        /// reached.
        /// </summary>
        public AfsReadBatteryUsageLogV1PeriodicV4Frame(ArraySegment<byte> rawBytes)
        {
            var bytes = FromBytes(rawBytes);

            _rawBytes = rawBytes;

            Voltage = bytes.Item1;
            Level = bytes.Item2;
            StateOfCharge = bytes.Item3;
            BleStreaming = bytes.Item4;
            NfmiStreaming = bytes.Item5;
            AudioOutputPower = bytes.Item6;
            BootCount = bytes.Item7;

            // The bounds span the whole ushort range.
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), 0, 65535);
            // Level arrives masked to 7 bits (0 to 127), so the band these bounds exclude is 101
            // to 127; for example, raw 0xE4 masks to 100, at the upper bound, while raw 0xFF masks
            // to 127, above it.
            Level.ThrowIfOutOfBounds(nameof(Level), 0, 100);
            StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), 0, 100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), 0, 100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), 0, 100);
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0, 48.0);
            // BootCount comes from a 4-bit mask, so it is already 0 to 15 and sits inside these
            // bounds.
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 15);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte StateOfCharge { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        public double AudioOutputPower { get; }

        public byte BootCount { get; }

        public BatteryLogRecordTypes RecordType { get; }

        /// <summary>
        /// Returns true in every case and hands out the decoded StateOfCharge.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = StateOfCharge;
            return true;
        }

        /// <summary>
        /// Lays out the wire form in FromBytes field order: voltage as two big-endian bytes at
        /// index 0, then level, state of charge, BLE and NFMI at 2 to 5, the fixed-point power from
        /// index 6, a zero byte, bootCount and a one-byte zero. No range checks run here, so values
        /// are written as given.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount)
        {
            var byteList = new List<byte>();
            
            byteList.AddRange(voltage.ToBigEndianBytes(2));
            byteList.Add(level);
            byteList.Add(stateOfCharge);
            byteList.Add(bleStreaming);
            byteList.Add(nfmiStreaming);
            byteList.AddRange(audioOutputPower.ToFixedPointBytes(0, 48.0, false, 6, 2));
            byteList.Add(0);
            byteList.Add(bootCount);
            // The trailing byte is zero, which keeps its top two bits clear, the condition
            // FromBytes demands of byte 9.
            byteList.AddRange(0.ToBigEndianBytes(1));

            // Pads short output with zeros so the result is never shorter than the ten bytes
            // FromBytes indexes into.
            if (byteList.Count < 10)
            {
                byteList.AddRange(new byte[10 - byteList.Count]);
            }

            return byteList;
        }

        /// <summary>
        /// Each field is decoded only if the segment's Count covers its byte; otherwise it stays 0.
        /// Level, state of charge and the two streaming bytes keep their low 7 bits, and bootCount
        /// keeps the low 4.
        /// </summary>
        public static (ushort voltage, byte level, byte stateOfCharge, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount) FromBytes(ArraySegment<byte> bytes)
        {
            var voltage = bytes.Count < 2 ? default : bytes.GetUInt16(0, true);
            var level = bytes.Count < 3 ? default : (byte)(bytes.Array[bytes.Offset + 2] & 0x7F);
            var stateOfCharge = bytes.Count < 4 ? default : (byte)(bytes.Array[bytes.Offset + 3] & 0x7F);
            var bleStreaming = bytes.Count < 5 ? default : (byte)(bytes.Array[bytes.Offset + 4] & 0x7F);
            var nfmiStreaming = bytes.Count < 6 ? default : (byte)(bytes.Array[bytes.Offset + 5] & 0x7F);
            // Power is read from offset 6 with the same 0 to 48.0 range and format arguments that
            // ToBytes passes to its encoder, so the two calls must change together.
            var audioOutputPower = bytes.Count < 7 ? default : bytes.GetDoubleFromFixedPointBytes( 6, 0, 48.0, false, 6, 2);
            // For example, byte 0x3A at offset 8 gives bootCount 10.
            var bootCount = bytes.Count < 9 ? default : (byte)(bytes.Array[bytes.Offset + 8] & 0x0F);

            // The top two bits of byte 9 must be zero. For example, 0x3F gives 0 and passes, while
            // 0x40 gives 1 and 0xC0 gives 3, and both of those throw. The lower six bits are not
            // read.
            if (((bytes.Array[bytes.Offset + 9] & 0xC0) >> 6) != 0)
            {
                throw new PiccoloProtocolCommandException( "Unexpected recordType value", null);
            }

            return (voltage, level, stateOfCharge, bleStreaming, nfmiStreaming, audioOutputPower, bootCount);
        }

        /// <summary>
        /// The result holds Count / numBytesPerFrame frames, so a trailing partial frame is
        /// dropped; for example, 25 bytes at 10 per frame gives two frames and ignores the last
        /// five. The break on a short remainder stops the loop from cutting past the data.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1PeriodicV4Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1PeriodicV4Frame[bytes.Count / numBytesPerFrame];

            var index = 0;

            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }

                ArraySegment<byte> frameArraySegment;
                // A frame under ten bytes is copied into a fresh zeroed 10-byte array, so the
                // bytes the protocol did not send decode as 0 and byte 9 passes the record check.
                // For example, 8-byte frames get bootCount 0, and GetBytes returns all ten padded
                // bytes.
                if (numBytesPerFrame < 10)
                {
                    // Not enough data from protocol, so we pad zeros
                    var zeroedBytes = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, zeroedBytes, 0, numBytesPerFrame);
                    frameArraySegment = new ArraySegment<byte>(zeroedBytes);
                }
                else
                {
                    // A frame of ten or more bytes is a view over the caller's array, not a copy,
                    // so later writes to that array show up in GetBytes. Bytes past index 9 are
                    // carried along but not decoded.
                    frameArraySegment = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                frames[index++] = new AfsReadBatteryUsageLogV1PeriodicV4Frame(frameArraySegment);
            }

            return frames;
        }

        /// <summary>
        /// A frame of another class, such as the V4a one, is not equal even when all its values
        /// match, because the type test fails first.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is AfsReadBatteryUsageLogV1PeriodicV4Frame other
                && (Voltage.Equals(other.Voltage) || Voltage.Equals(other.Voltage))
                && (Level.Equals(other.Level) || Level.Equals(other.Level))
                && (StateOfCharge.Equals(other.StateOfCharge) || StateOfCharge.Equals(other.StateOfCharge))
                && (BleStreaming.Equals(other.BleStreaming) || BleStreaming.Equals(other.BleStreaming))
                && (NfmiStreaming.Equals(other.NfmiStreaming) || NfmiStreaming.Equals(other.NfmiStreaming))
                && (AudioOutputPower.Equals(other.AudioOutputPower) || AudioOutputPower.Equals(other.AudioOutputPower))
                && (BootCount.Equals(other.BootCount) || BootCount.Equals(other.BootCount))
                && (RecordType.Equals(other.RecordType) || RecordType.Equals(other.RecordType));
        }

        /// <summary>
        /// Each property's hash is multiplied by 397 and XORed in. Because every term uses the same
        /// multiplier, the order of the fields does not change the result. The same properties that
        /// Equals compares are covered, so equal frames get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                hashCode = hashCode ^ Voltage.GetHashCode() * 397;
                hashCode = hashCode ^ Level.GetHashCode() * 397;
                hashCode = hashCode ^ StateOfCharge.GetHashCode() * 397;
                hashCode = hashCode ^ BleStreaming.GetHashCode() * 397;
                hashCode = hashCode ^ NfmiStreaming.GetHashCode() * 397;
                hashCode = hashCode ^ AudioOutputPower.GetHashCode() * 397;
                hashCode = hashCode ^ BootCount.GetHashCode() * 397;
                hashCode = hashCode ^ RecordType.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <summary>
        /// Prints every property in declaration order inside the class name, e.g.
        /// "AfsReadBatteryUsageLogV1PeriodicV4Frame(Voltage: 3800, Level: 80, ...)".
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder("AfsReadBatteryUsageLogV1PeriodicV4Frame(");
            stringBuilder.Append($"Voltage: {Voltage}");
            stringBuilder.Append($", Level: {Level}");
            stringBuilder.Append($", StateOfCharge: {StateOfCharge}");
            stringBuilder.Append($", BleStreaming: {BleStreaming}");
            stringBuilder.Append($", NfmiStreaming: {NfmiStreaming}");
            stringBuilder.Append($", AudioOutputPower: {AudioOutputPower}");
            stringBuilder.Append($", BootCount: {BootCount}");
            stringBuilder.Append($", RecordType: {RecordType}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// ArraySegment implements IReadOnlyList&lt;byte&gt;, so the stored segment is returned as
        /// is, without copying.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This method and AsPeriodicBaseFrame are the only accessors here that return this; every
        /// other As* method returns null for this class.
        /// </summary>
        public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame()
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

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame()
        {
            return this;
        }

        public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame()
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

        /// <summary>
        /// Read only by GetBytes; decoding works on the constructor argument.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
