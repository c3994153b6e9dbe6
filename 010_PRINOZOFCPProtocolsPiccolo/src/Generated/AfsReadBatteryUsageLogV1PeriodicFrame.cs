/*
 * Decodes and encodes an eight-byte periodic battery log record whose first seven bytes share the
 * default frame's layout, but which requires the top two bits of byte 7 to be zero. The
 * constructor runs FromBytes, which throws PiccoloProtocolCommandException when those bits differ,
 * then copies the decoded values into read-only properties and range-checks them. ToBytes writes
 * byte 7 as all zeros, so its output passes that check. ArrayFromBytes slices a buffer into
 * records and builds one frame from each.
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
    internal  class AfsReadBatteryUsageLogV1PeriodicFrame : IAfsReadBatteryUsageLogV1PeriodicFrame
    {
        /// <summary>
        /// The segment given to the constructor, returned by GetBytes; when the default frame's
        /// AsPeriodicFrame creates this object, it is that frame's own raw segment.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Takes no version numbers; decoding throws before any property is set if the record-type
        /// bits are not zero.
        /// </summary>
        public AfsReadBatteryUsageLogV1PeriodicFrame(ArraySegment<byte> rawBytes)
        {
            var values = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Voltage = values.Voltage;
            Level = values.Level;
            BleStreaming = values.BleStreaming;
            NfmiStreaming = values.NfmiStreaming;
            AudioOutputPower = values.AudioOutputPower;
            BootCount = values.BootCount;
            // Level, BleStreaming and NfmiStreaming decode from seven bits, so values 101 to 127
            // fall outside the checked range, while BootCount's four bits always fit 0 to 15.
            Voltage.ThrowIfOutOfBounds(nameof(Voltage), 0, 65535);
            Level.ThrowIfOutOfBounds(nameof(Level), 0, 100);
            BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), 0, 100);
            NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), 0, 100);
            AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0, 48);
            BootCount.ThrowIfOutOfBounds(nameof(BootCount), 0, 15);
        }

        public ushort Voltage { get; }

        public byte Level { get; }

        public byte BleStreaming { get; }

        public byte NfmiStreaming { get; }

        public double AudioOutputPower { get; }

        public byte BootCount { get; }

        public BatteryLogRecordTypes RecordType { get; }

        /// <summary>
        /// This layout has no state-of-charge field, so the method always reports false with value
        /// 0.
        /// </summary>
        public bool TryGetStateOfCharge(out byte value)
        {
            value = 0;
            return false;
        }

        /// <summary>
        /// Unlike the default frame, bootCount fills all of byte 6, so a value above 15 sets
        /// high-nibble bits that FromBytes then masks away. Byte 7 is written as a single zero
        /// byte, which leaves the record-type bits at the value FromBytes expects.
        /// </summary>
        [NotNull]
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount)
        {
            var bytes = new List<byte>();
            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(bleStreaming);
            bytes.Add(nfmiStreaming);
            bytes.AddRange(audioOutputPower.ToFixedPointBytes(0, 48, false, 6, 2));
            bytes.Add(bootCount);
            bytes.AddRange(0.ToBigEndianBytes(1));
            if (bytes.Count < 8)
            {
                // Pads with zeros to at least the eight bytes FromBytes reads.
                bytes.AddRange(new byte[8 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Uses the same offsets and masks as the default frame for the first seven bytes, but
        /// ignores byte 6's high nibble and byte 7's low six bits. Segments shorter than 8 bytes
        /// decode the missing fields as zero and pass the record-type check, since the missing
        /// value also defaults to 0.
        /// </summary>
        public static (ushort Voltage, byte Level, byte BleStreaming, byte NfmiStreaming, double AudioOutputPower, byte BootCount) FromBytes(ArraySegment<byte> bytes)
        {
            ushort voltage = bytes.Count < 2 ? default(ushort) : bytes.GetUInt16(0);
            byte level = bytes.Count < 3 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 2] & 0b_0111_1111);
            byte bleStreaming = bytes.Count < 4 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 3] & 0b_0111_1111);
            byte nfmiStreaming = bytes.Count < 5 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 4] & 0b_0111_1111);
            double audioOutputPower = bytes.Count < 6 ? default(double) : bytes.GetDoubleFromFixedPointBytes(5, 0, 48, false, 6, 2);
            byte bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 0b_0000_1111);
            var expectedRecordType = (byte) 0;
            // Example: byte 7 = 0x4A gives 0x40 >> 6 = 1, which differs from 0 and throws; 0x0A
            // gives 0 and passes.
            var recordTypeValue = bytes.Count < 8 ? default(byte) : (byte) (bytes.Array[bytes.Offset + 7] & 0b_1100_0000) >> 6;
            if (recordTypeValue != expectedRecordType)
            {
                throw new PiccoloProtocolCommandException("Unexpected recordType value");
            }
            return (voltage, level, bleStreaming, nfmiStreaming, audioOutputPower, bootCount);
        }
        /// <summary>
        /// Splits the buffer the same way as the default frame's ArrayFromBytes. Each constructor
        /// decodes at once, so a single record with non-zero record-type bits throws and no array
        /// is returned.
        /// </summary>
        [NotNull]
        public static IAfsReadBatteryUsageLogV1PeriodicFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1PeriodicFrame[bytes.Count / numBytesPerFrame];
            int framesIndex = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> framebytes;
                // Short records are copied into a zero-filled 8-byte array, so the unread tail
                // decodes as 0 and passes the record-type check.
                if (numBytesPerFrame < 8)
                {
                    var frameSizedArray = new byte[8];
                    Array.Copy(bytes.Array, bytes.Offset + i, frameSizedArray, 0, numBytesPerFrame);
                    framebytes = new ArraySegment<byte>(frameSizedArray);
                }
                else
                {
                    framebytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                frames[framesIndex++] = new AfsReadBatteryUsageLogV1PeriodicFrame(framebytes);
            }
            return frames;
        }

        /// <summary>
        /// Compares decoded values only, never the raw bytes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) 
                return true;
            if (!(obj is AfsReadBatteryUsageLogV1PeriodicFrame)) 
                return false;
            var other = (AfsReadBatteryUsageLogV1PeriodicFrame)obj;
            return
                Equals(Voltage, other.Voltage) &&
                Equals(Level, other.Level) &&
                Equals(BleStreaming, other.BleStreaming) &&
                Equals(NfmiStreaming, other.NfmiStreaming) &&
                Equals(AudioOutputPower, other.AudioOutputPower) &&
                Equals(BootCount, other.BootCount) &&
                Equals(RecordType, other.RecordType);
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares.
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
                result = result ^ (RecordType.GetHashCode() * 397);
                return result;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder(@"AfsReadBatteryUsageLogV1PeriodicFrame(");
            sb.Append($"Voltage: {Voltage}");
            sb.Append($", Level: {Level}");
            sb.Append($", BleStreaming: {BleStreaming}");
            sb.Append($", NfmiStreaming: {NfmiStreaming}");
            sb.Append($", AudioOutputPower: {AudioOutputPower}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", RecordType: {RecordType}");
            sb.Append(@")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored segment itself, which may be longer than eight bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// Only AsPeriodicFrame and AsPeriodicBaseFrame return this; every other conversion returns
        /// null, since this type holds no major/minor pair to gate on.
        /// </summary>
        public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame()
        {
            return this;
        }

        public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame()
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
    }
}
