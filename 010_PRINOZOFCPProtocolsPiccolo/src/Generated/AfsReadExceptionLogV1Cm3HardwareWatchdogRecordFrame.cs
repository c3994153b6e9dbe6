/*
 * Decodes and encodes one exception-log record of the EzairoCm3 hardware-watchdog kind, laid out
 * in 40 bytes. ToBytes writes fixed fields at fixed offsets, and FromBytes reads them back from
 * the same offsets after first checking the group and code words. The constructor runs FromBytes,
 * stores the decoded values and range-checks them, and ArrayFromBytes cuts a buffer into
 * fixed-size records, zero-padding short ones to 40 bytes before building each frame. Equality and
 * hashing use only the decoded fields, and the As* methods let a caller holding a general record
 * interface find this kind by a non-null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame : IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame
    {
        /// <summary>
        /// The segment handed to the constructor is kept as it is for GetBytes. An ArraySegment is
        /// a view, not a copy, so later writes to its array show up in GetBytes but not in the
        /// decoded properties.
        /// </summary>
        readonly ArraySegment<byte> _rawBytes;

        public AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes runs before anything is stored, so a wrong group or code word throws
            // before any property is set.
            var fromBytes = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Pc = fromBytes.pc;
            Lr = fromBytes.lr;
            BootCountValid = fromBytes.bootCountValid;
            BootCount = fromBytes.bootCount;
            ExceptionCount = fromBytes.exceptionCount;
            UpTime = fromBytes.upTime;
            OnTime = fromBytes.onTime;
            MinVoltage = fromBytes.minVoltage;
            Voltage = fromBytes.voltage;
            DateTime = fromBytes.dateTime;

            // Each decoded value is checked against its width on the wire: 32 bits for Pc and Lr,
            // one byte for each count, 24 bits for each time and 12 bits for each voltage.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Pc, nameof(Pc), (uint)0, (uint)0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Lr, nameof(Lr), (uint)0, (uint)0xFFFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ExceptionCount, nameof(ExceptionCount), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(UpTime, nameof(UpTime), (uint)0, (uint)0xFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(OnTime, nameof(OnTime), (uint)0, (uint)0xFFFFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MinVoltage, nameof(MinVoltage), (ushort)0, (ushort)0xFFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Voltage, nameof(Voltage), (ushort)0, (ushort)0xFFF);
        }

        /// <summary>
        /// This is fixed rather than read from the bytes, and it matches the code word that
        /// FromBytes demands at offset 2.
        /// </summary>
        public EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.HardwareWatchdog;

        public uint Pc { get; }

        public uint Lr { get; }

        /// <summary>
        /// Only bit 0 of byte 13 is used, and the other bits of that byte are ignored.
        /// </summary>
        public bool BootCountValid { get; }

        public byte BootCount { get; }

        public byte ExceptionCount { get; }

        public uint UpTime { get; }

        public uint OnTime { get; }

        public ushort MinVoltage { get; }

        public ushort Voltage { get; }

        /// <summary>
        /// This is null when the record is shorter than 40 bytes or when its stored seconds are
        /// zero.
        /// </summary>
        public DateTimeOffset? DateTime { get; }

        /// <summary>
        /// The layout is: group at 0-1, code at 2-3, pc at 4-7, lr at 8-11, flags at 13, bootCount
        /// at 14, exceptionCount at 15, upTime at 17-19, onTime at 21-23, packed voltages at 25-27
        /// and seconds at 36-39, with zeros everywhere else. Any edit must keep FromBytes in step.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint pc, uint lr, bool bootCountValid, byte bootCount,
            byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(((int)ExceptionGroups.EzairoCm3).ToBigEndianBytes(2));
            bytes.AddRange(((int)EzairoCm3ExceptionCodes.HardwareWatchdog).ToBigEndianBytes(2));
            bytes.AddRange(pc.ToBigEndianBytes(4));
            bytes.AddRange(lr.ToBigEndianBytes(4));
            // Byte 12 is reserved, so this zero puts the flags byte at offset 13 where FromBytes
            // looks for it.
            bytes.Add(0);
            byte tmp11 = 0;
            if (bootCountValid)
            {
                tmp11 |= 0x01;
            }
            bytes.Add(tmp11);
            bytes.AddRange(((uint)bootCount).ToBigEndianBytes(1));
            bytes.AddRange(((uint)exceptionCount).ToBigEndianBytes(1));
            // A zero byte goes before each 3-byte field so that upTime, onTime and the voltage
            // word start at offsets 17, 21 and 25.
            bytes.Add(0);
            bytes.AddRange(upTime.ToBigEndianBytes(3));
            bytes.Add(0);
            bytes.AddRange(onTime.ToBigEndianBytes(3));
            bytes.Add(0);
            // The two 12-bit voltages share 24 bits, with minVoltage on top. For example,
            // minVoltage 0x123 and voltage 0x456 give 0x123456, which is written as 12 34 56.
            uint tmp24 = 0;
            tmp24 |= (uint)minVoltage << 12;
            tmp24 |= voltage;
            bytes.AddRange(tmp24.ToBigEndianBytes(3));
            // Bytes 28-35 are left zero, which puts the timestamp at offset 36.
            bytes.AddRange(new byte[8]);
            // A null date is written as zero seconds, and FromBytes turns zero seconds back into
            // null, so null round-trips.
            if (dateTime == null)
            {
                dateTime = DateTimeElementDefinition.UtcEpoch;
            }

            // The uint cast drops fractions, so a time 90.7 seconds after UtcEpoch is stored as
            // 90.
            bytes.AddRange(((uint)(dateTime.Value - DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            if (bytes.Count < 40)
            {
                bytes.AddRange(new byte[40 - bytes.Count]);
            }

            return bytes;
        }

        public static (uint pc, uint lr, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes)
        {
            // The group and code words are always read, while every later field is read only when
            // the segment is long enough to hold it.
            if (bytes.GetUInt16(0, true) != (int)ExceptionGroups.EzairoCm3)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }

            if (bytes.GetUInt16(2, true) != (int)EzairoCm3ExceptionCodes.HardwareWatchdog)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }

            // A field whose last byte lies past the segment's end decodes as zero. For example, a
            // 16-byte record yields pc, lr, the flag and both counts, but zero for upTime, onTime
            // and both voltages.
            uint? pc = bytes.Count >= 8 ? bytes.GetUInt32(4, true) : 0;
            uint? lr = bytes.Count >= 12 ? bytes.GetUInt32(8, true) : 0;
            // Because of the short-circuit, a record shorter than 14 bytes gives false here
            // without touching the array.
            bool? bootCountValid = bytes.Count >= 14 && (bytes.Array[bytes.Offset + 13] & 0x01) != 0;

            byte? bootCount = bytes.Count >= 15 ? bytes.Array[bytes.Offset + 14] : (byte)0;
            byte? exceptionCount = bytes.Count >= 16 ? bytes.Array[bytes.Offset + 15] : (byte)0;
            uint? upTime = bytes.Count >= 20 ? bytes.GetUInt24(17, true) : 0;
            uint? onTime = bytes.Count >= 24 ? bytes.GetUInt24(21, true) : 0;

            // Unpacking mirrors ToBytes: a reading of 0x123456 gives minVoltage 0x123 (the top 12
            // bits) and voltage 0x456 (the low 12 bits). A record shorter than 28 bytes gives zero
            // for both.
            var reading = bytes.Count >= 28 ? bytes.GetUInt24(25, true) : 0;
            ushort? minVoltage = (ushort)(reading >> 12);
            ushort? voltage = (ushort)(reading & 0xFFF);
            DateTimeOffset? dateTime = bytes.Count < 40 ? (DateTimeOffset?)null : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36, true));
            // Zero stored seconds mean "no date" and map to null, which mirrors how ToBytes writes
            // a null date.
            if (dateTime == DateTimeElementDefinition.UtcEpoch)
            {
                dateTime = null;
            }

            // Every nullable here was given either a read value or zero, so .Value cannot hit
            // null; only dateTime is passed on as nullable.
            return (pc.Value, lr.Value, bootCountValid.Value, bootCount.Value, exceptionCount.Value, upTime.Value,
                onTime.Value, minVoltage.Value, voltage.Value, dateTime);
        }

        /// <summary>
        /// Frames are numBytesPerFrame apart in the buffer, and each one is decoded as its own
        /// record.
        /// </summary>
        public static IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // The frame count is rounded down. For example, 100 bytes at 40 per frame make 2
            // frames, and the trailing 20 bytes are dropped by the break below. A numBytesPerFrame
            // of zero throws DivideByZeroException here.
            IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame[] result = new IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame[bytes.Count / numBytesPerFrame];
            int frameIndex = 0;
            int i = 0;
            ArraySegment<byte> frameBytes;
            for (; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                {
                    break;
                }

                // A frame shorter than 40 bytes is copied into a zero-filled 40-byte buffer, so
                // any field past the frame's length decodes as zero. GetBytes on that frame then
                // returns the padded copy rather than the source bytes.
                if (numBytesPerFrame < 40)
                {
                    var paddedBytes = new byte[40];
                    Array.Copy(bytes.Array, bytes.Offset + i, paddedBytes, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(paddedBytes);
                }
                else
                {
                    // A frame of 40 bytes or more shares the source array. Bytes past offset 40
                    // stay visible through GetBytes but are never decoded.
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                result[frameIndex++] = new AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame(frameBytes);
            }

            return result;
        }

        /// <summary>
        /// Only decoded fields are compared, so frames that differ only in reserved bytes or extra
        /// trailing bytes count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame frame))
            {
                return false;
            }

            return ExceptionCode.Equals(frame.ExceptionCode) &&
                Pc.Equals(frame.Pc) &&
                Lr.Equals(frame.Lr) &&
                BootCountValid.Equals(frame.BootCountValid) &&
                BootCount.Equals(frame.BootCount) &&
                ExceptionCount.Equals(frame.ExceptionCount) &&
                UpTime.Equals(frame.UpTime) &&
                OnTime.Equals(frame.OnTime) &&
                MinVoltage.Equals(frame.MinVoltage) &&
                Voltage.Equals(frame.Voltage) &&
                DateTime.Equals(frame.DateTime);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Each field's hash is scaled by the same factor and XORed in, so the result does
                // not depend on field order. Equal frames still get equal hashes because the same
                // fields feed Equals.
                hashCode ^= ExceptionCode.GetHashCode() * 397;
                hashCode ^= Pc.GetHashCode() * 397;
                hashCode ^= Lr.GetHashCode() * 397;
                hashCode ^= BootCountValid.GetHashCode() * 397;
                hashCode ^= BootCount.GetHashCode() * 397;
                hashCode ^= ExceptionCount.GetHashCode() * 397;
                hashCode ^= UpTime.GetHashCode() * 397;
                hashCode ^= OnTime.GetHashCode() * 397;
                hashCode ^= MinVoltage.GetHashCode() * 397;
                hashCode ^= Voltage.GetHashCode() * 397;
                hashCode ^= DateTime.GetHashCode() * 397;
                return hashCode;
            }
        }

        /// <summary>
        /// The static ExceptionGroup is included in the text, and DateTime is left out entirely
        /// when it is null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame(");
            stringBuilder.Append($"ExceptionGroup: {ExceptionGroup}");
            stringBuilder.Append($", ExceptionCode: {ExceptionCode}");
            stringBuilder.Append($", Pc: {Pc}");
            stringBuilder.Append($", Lr: {Lr}");
            stringBuilder.Append($", BootCountValid: {BootCountValid}");
            stringBuilder.Append($", BootCount: {BootCount}");
            stringBuilder.Append($", ExceptionCount: {ExceptionCount}");
            stringBuilder.Append($", UpTime: {UpTime}");
            stringBuilder.Append($", OnTime: {OnTime}");
            stringBuilder.Append($", MinVoltage: {MinVoltage}");
            stringBuilder.Append($", Voltage: {Voltage}");
            if (DateTime != null)
            {
                stringBuilder.Append($", DateTime: {DateTime}");
            }

            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// This returns the stored segment rather than a fresh encoding, so it can differ from what
        /// ToBytes would produce for the same values.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Only the two watchdog casts return this, and every other As* method returns null, so a
        /// caller can tell the record kind by which cast is non-null.
        /// </summary>
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame()
        {
            return this;
        }

        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame()
        {
            return null;
        }

        /// <summary>
        /// The base-frame casts follow the same pattern: this for the watchdog kind and null for
        /// every other kind.
        /// </summary>
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame()
        {
            return this;
        }

        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame()
        {
            return null;
        }

        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <summary>
        /// This is the same group value that FromBytes requires at offset 0 and that ToBytes writes
        /// there.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
    }
}
