/*
 * Decodes and encodes a ten-byte startup record laid out byte for byte like the V3 startup frame.
 * The constructor decodes through FromBytes, bounds-checks the fields and stores the raw segment
 * for GetBytes. ToBytes is the inverse of FromBytes. ArrayFromBytes turns a buffer of back-to-back
 * records into instances. Apart from its own type and the startup base, every As accessor yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBatteryUsageLogV1StartupV4Frame : IAfsReadBatteryUsageLogV1StartupV4Frame
    {
        /// <summary>
        /// Constant for every instance, because FromBytes throws on anything but record type 1.
        /// </summary>
        public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Startup;

        public AfsReadBatteryUsageLogV1StartupV4Frame(ArraySegment<byte> rawBytes)
        {
            // Decoding comes first, so a bad record type throws before any property is assigned.
            var frame = FromBytes(rawBytes);
            this._rawBytes = rawBytes;
            this.Voltage = frame.Voltage;
            this.Level = frame.Level;
            this.StateOfCharge = frame.StateOfCharge;
            this.DateTime = frame.DateTime;
            this.BootCount = frame.BootCount;
            this.Voltage.ThrowIfOutOfBounds(nameof(this.Voltage), (ushort)0, (ushort)65535);
            // Level is masked to 7 bits when decoded, so a stored 0xE4 gives 100 and passes, while
            // 0x65 gives 101 and fails this check.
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
        /// Yields the undecoded seconds value from bytes 4..7; the result is always true.
        /// </summary>
        public bool TryGetDateTime(out uint value)
        {
            value = this.DateTime;
            return true;
        }

        /// <summary>
        /// No DateTimeOffset exists for this version, so the result is false and the output is
        /// default.
        /// </summary>
        public bool TryGetDateTime(out DateTimeOffset value)
        {
            value = default;
            return false;
        }

        /// <summary>
        /// Produces exactly the bytes FromBytes expects. The fields go in order, then byte 9 set to
        /// 64. Inputs are not masked, so callers keep level and state of charge within 0..100 and
        /// boot count within 0..15 for the result to decode the same.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, uint dateTime, byte bootCount)
        {
            var bytes = new List<byte>();

            bytes.AddRange(voltage.ToBigEndianBytes(2));
            bytes.Add(level);
            bytes.Add(stateOfCharge);
            bytes.AddRange(dateTime.ToBigEndianBytes(4));
            bytes.Add(bootCount);
            // The record type 1 sits in the top two bits of this byte: (64 & 192) >> 6 = 1.
            bytes.AddRange(64.ToBigEndianBytes(1));

            // Guarantees at least the ten bytes that FromBytes indexes.
            if (bytes.Count < 10)
            {
                bytes.AddRange(new byte[10 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Reads fixed offsets from the segment's Offset. Missing trailing fields decode as 0
        /// rather than throwing, except byte 9, which is always read.
        /// </summary>
        public static (ushort Voltage, byte Level, byte StateOfCharge, uint DateTime, byte BootCount) FromBytes(ArraySegment<byte> bytes)
        {
            // GetUInt16(0, true) reads segment bytes 0 and 1. Voltage falls back to 0 when fewer
            // than two bytes are present.
            var voltage = bytes.Count < 2 ? (ushort)0 : bytes.GetUInt16(0, true);
            var level = (byte)(bytes.Count < 3 ? 0 : (byte)((bytes.Array[bytes.Offset + 2] & 127)));
            var stateOfCharge = (byte)(bytes.Count < 4 ? 0 : (byte)((bytes.Array[bytes.Offset + 3] & 127)));
            var dateTime = bytes.Count < 8 ? (uint)0 : bytes.GetUInt32(4, true);
            // Keeps the low nibble; for example, 0xF7 gives boot count 7.
            var bootCount = (byte)(bytes.Count < 9 ? 0 : (byte)((bytes.Array[bytes.Offset + 8] & 15)));
            // There is no Count guard here, so the underlying array must reach Offset + 9.
            // ArrayFromBytes pads short chunks to ensure it.
            var recordType = (byte)((bytes.Array[bytes.Offset + 9] & 192) >> 6);

            // Record types 0, 2 and 3 raise PiccoloProtocolCommandException; for example, byte 9 =
            // 0xC0 gives 3.
            if (recordType != 1)
            {
                throw new PiccoloProtocolCommandException($"Unexpected recordType value");
            }

            return (voltage, level, stateOfCharge, dateTime, bootCount);
        }

        /// <summary>
        /// With 30 bytes at 10 per frame, this yields 3 frames, and a 31st byte would be dropped. A
        /// zero frame size throws DivideByZeroException. Any chunk that fails to decode propagates
        /// its exception.
        /// </summary>
        public static IAfsReadBatteryUsageLogV1StartupV4Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var frames = new AfsReadBatteryUsageLogV1StartupV4Frame[bytes.Count / numBytesPerFrame];
            var len = 0;
            for (int i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // A remainder smaller than one frame ends the loop, so len never exceeds the array
                // length.
                if ((bytes.Count - i) < numBytesPerFrame)
                {
                    break;
                }

                ArraySegment<byte> frameBytes;

                // Short chunks are copied into a fresh zeroed 10-byte array so byte 9 is
                // addressable. Positions past numBytesPerFrame hold zero.
                if (numBytesPerFrame < 10)
                {
                    var tmp = new byte[10];
                    Array.Copy(bytes.Array, bytes.Offset + i, tmp, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(tmp);
                }
                else
                {
                    // No copy is made here. The frame's segment and GetBytes share the caller's
                    // array.
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                frames[len++] = new AfsReadBatteryUsageLogV1StartupV4Frame(frameBytes);
            }

            return frames;
        }

        /// <summary>
        /// Compares decoded fields, so masked-off bits are ignored; for example, boot count bytes
        /// 0x05 and 0xF5 match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // This is a reference comparison, a shortcut for the same instance.
            if (this == obj)
            {
                return true;
            }
            
            if (!(obj is AfsReadBatteryUsageLogV1StartupV4Frame other))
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
        /// Uses the same fields Equals compares, which keeps equal frames at equal hashes.
        /// unchecked allows the products to overflow silently.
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

        /// <summary>
        /// Shows decoded values; DateTime prints as the raw uint.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder($"{nameof(AfsReadBatteryUsageLogV1StartupV4Frame)}(");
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
        /// Returns the stored input segment. For short chunks from ArrayFromBytes, this is the
        /// 10-byte padded copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// This accessor and AsStartupBaseFrame return this; every other As accessor returns null,
        /// so callers pick the record kind by a null test.
        /// </summary>
        public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame()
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

        public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame()
        {
            return null;
        }

        public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame()
        {
            return null;
        }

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
        /// The constructor's input segment, which may be a view into the caller's buffer.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
    }
}
