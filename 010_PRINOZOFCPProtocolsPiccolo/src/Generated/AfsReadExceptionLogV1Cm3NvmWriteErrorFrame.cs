/*
 * Decodes and encodes one 40-byte exception-log record of the EzairoCm3 group with the
 * NvmWriteError code. The constructor runs FromBytes over a raw segment, keeps that segment for
 * GetBytes and exposes each decoded field as a read-only property. ToBytes does the reverse and
 * builds the same layout from field values. ArrayFromBytes cuts a buffer of many records into
 * fixed-size slices and builds one frame per slice, zero-padding short slices to 40 bytes first.
 * The As* methods tell a caller holding the shared record interfaces which kind of record this is.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadExceptionLogV1Cm3NvmWriteErrorFrame : IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame, IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame
    {
        /// <summary>
        /// The segment handed to the constructor, kept as is. Being an ArraySegment it shares the
        /// caller's array, so later writes to that array change what GetBytes returns but not the
        /// properties already decoded.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// These are the fixed values FromBytes requires in bytes 0-1 (group) and 2-3 (code). Any
        /// other value there makes decoding throw.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        public EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.NvmWriteError;

        /// <summary>
        /// Decoding runs first, so a segment with the wrong group or code throws before any
        /// property is set. The bounds checks after it use 24-bit limits for the two times and
        /// 12-bit limits for the voltages, matching the bits the layout gives each field.
        /// </summary>
        public AfsReadExceptionLogV1Cm3NvmWriteErrorFrame(ArraySegment<byte> rawBytes)
        {
            var (address, spaceId, retries, bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, dateTime) = FromBytes(rawBytes);

            _rawBytes = rawBytes;

            Address = address;
            SpaceId = spaceId;
            Retries = retries;
            BootCountValid = bootCountValid;
            BootCount = bootCount;
            ExceptionCount = exceptionCount;
            UpTime = upTime;
            OnTime = onTime;
            MinVoltage = minVoltage;
            Voltage = voltage;
            DateTime = dateTime;

            address.ThrowIfOutOfBounds(nameof(Address), 0, uint.MaxValue);
            retries.ThrowIfOutOfBounds(nameof(Retries), ushort.MinValue, ushort.MaxValue);
            bootCount.ThrowIfOutOfBounds(nameof(BootCount), byte.MinValue, byte.MaxValue);
            exceptionCount.ThrowIfOutOfBounds(nameof(ExceptionCount), byte.MinValue, byte.MaxValue);
            upTime.ThrowIfOutOfBounds(nameof(UpTime), 0, 16777215);
            onTime.ThrowIfOutOfBounds(nameof(OnTime), 0, 16777215);
            minVoltage.ThrowIfOutOfBounds(nameof(MinVoltage), 0, 4095);
            voltage.ThrowIfOutOfBounds(nameof(Voltage), 0, 4095);
        }

        public uint Address { get; }

        public MemoryTargetIdsV1 SpaceId { get; }

        public ushort Retries { get; }

        public bool BootCountValid { get; }

        public byte BootCount { get; }

        public byte ExceptionCount { get; }

        public uint UpTime { get; }

        public uint OnTime { get; }

        public ushort MinVoltage { get; }

        public ushort Voltage { get; }

        public DateTimeOffset? DateTime { get; }

        /// <summary>
        /// Writes the record big-endian in this order: group (0-1), code (2-3), address (4-7),
        /// zero, space id (9), retries (10-11), zero, flag byte (13, bit 0 = bootCountValid), boot
        /// count (14), exception count (15), zero, up time (17-19), zero, on time (21-23), zero,
        /// packed voltages (25-27), eight zero bytes (28-35) and seconds since UtcEpoch (36-39).
        /// That comes to 40 bytes at the same offsets FromBytes reads, so the padding step at the
        /// end adds nothing for this layout.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint address, MemoryTargetIdsV1 spaceId, ushort retries, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime)
        {
            var buffer = new List<byte>();
            buffer.AddRange(((int)ExceptionGroups.EzairoCm3).ToBigEndianBytes(2));
            buffer.AddRange(((int)EzairoCm3ExceptionCodes.NvmWriteError).ToBigEndianBytes(2));
            buffer.AddRange(address.ToBigEndianBytes(4));
            buffer.Add(0);
            buffer.AddRange(((int)spaceId).ToBigEndianBytes(1));
            buffer.AddRange(retries.ToBigEndianBytes(2));
            buffer.Add(0);
            byte bootCountValidByte = 0;
            if (bootCountValid)
                bootCountValidByte |= 1;
            buffer.Add(bootCountValidByte);
            buffer.AddRange(bootCount.ToBigEndianBytes(1));
            buffer.AddRange(exceptionCount.ToBigEndianBytes(1));
            buffer.Add(0);
            buffer.AddRange(upTime.ToBigEndianBytes(3));
            buffer.Add(0);
            buffer.AddRange(onTime.ToBigEndianBytes(3));
            buffer.Add(0);
            // Packs both 12-bit voltages into 24 bits with the minimum in the high half. For
            // example, minVoltage 200 and voltage 250 give 200 * 4096 + 250 = 819450, which
            // FromBytes splits back with >> 12 and & 0xFFF. Nothing here checks the voltage, so a
            // value above 4095 would run into the minVoltage bits.
            uint v = 0;
            v |= ((uint)minVoltage) << 12;
            v |= voltage;
            buffer.AddRange(v.ToBigEndianBytes(3));
            buffer.AddRange(new byte[8]);
            
            // A null time is written as zero seconds, and FromBytes reads zero back as null, so
            // null round-trips. A time exactly at UtcEpoch also comes back as null. The cast drops
            // fractions of a second.
            if (!dateTime.HasValue)
                dateTime = DateTimeElementDefinition.UtcEpoch;
            buffer.AddRange(((uint)(dateTime.Value - DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            if (buffer.Count < 40)
                buffer.AddRange(new byte[40 - buffer.Count]);

            return buffer;
        }

        /// <summary>
        /// Checks the group and code, then reads each later field only if the segment is long
        /// enough to hold it; otherwise it uses 0, false or null. For example, a 20-byte segment
        /// yields every field from address through up time, while on time and both voltages come
        /// out as 0 and the time as null.
        /// </summary>
        public static (uint address, MemoryTargetIdsV1 spaceId, ushort retries, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes)
        {
            if (bytes.GetUInt16(0) != (int)ExceptionGroups.EzairoCm3)
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            if (bytes.GetUInt16(2) != (int)EzairoCm3ExceptionCodes.NvmWriteError)
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");

            var address = bytes.Count < 8 ? 0 : bytes.GetUInt32(4);
            var spaceId = (MemoryTargetIdsV1)(bytes.Count < 10 ? 0 : bytes.Array[bytes.Offset + 9]);
            var retries = bytes.Count < 12 ? (ushort)0 : bytes.GetUInt16(10);
            var bootCountValid = bytes.Count < 14 ? false : (bytes.Array[bytes.Offset + 13] & ((byte)0x01)) != 0;
            var bootCount = bytes.Count < 15 ? (byte)0 : bytes.Array[bytes.Offset + 14];
            var exceptionCount = bytes.Count < 16 ? (byte)0 : bytes.Array[bytes.Offset + 15];
            var upTime = bytes.Count < 20 ? 0 : bytes.GetUInt24(17);
            var onTime = bytes.Count < 24 ? 0 : bytes.GetUInt24(21);
            // Both voltages come from the same three bytes at offset 25. The top 12 bits hold the
            // minimum and the low 12 bits the current value.
            var minVoltage = (ushort)((bytes.Count < 27 ? 0 : bytes.GetUInt24(25)) >> 12);
            var voltage = (ushort)((bytes.Count < 28 ? 0 : bytes.GetUInt24(25)) & 0xFFF);
            // The time needs the full 40 bytes. A stored count of zero seconds equals UtcEpoch and
            // is reported as null, which is the value ToBytes writes for a null time.
            DateTimeOffset? dateTime = bytes.Count < 40 ? null : (DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36)) == DateTimeElementDefinition.UtcEpoch) ? null : (DateTimeOffset?)(DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36)));

            return (address, spaceId, retries, bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, dateTime);
        }

        /// <summary>
        /// numBytesPerFrame must be nonzero because it divides the count. The result holds one
        /// entry per whole frame and drops any trailing partial frame: 100 bytes at 40 per frame
        /// give 2 frames, and the last 20 bytes are ignored.
        /// </summary>
        public static IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var retVal = new AfsReadExceptionLogV1Cm3NvmWriteErrorFrame[bytes.Count / numBytesPerFrame];
            var count = 0;

            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                if (bytes.Count - i < numBytesPerFrame)
                    break;

                ArraySegment<byte> frameBytes;
                // A slice shorter than 40 bytes is copied into a zeroed 40-byte buffer, so
                // FromBytes sees the full length and reads the missing tail as zeros; the time
                // there is then zero and decodes as null. Slices of 40 bytes or more stay views
                // onto the caller's array.
                if (numBytesPerFrame < 40)
                {
                    var temp = new byte[40];
                    Array.Copy(bytes.Array, bytes.Offset + i, temp, 0, numBytesPerFrame);
                    frameBytes = new ArraySegment<byte>(temp);
                }
                else
                {
                    frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }
                retVal[count++] = new AfsReadExceptionLogV1Cm3NvmWriteErrorFrame(frameBytes);
            }

            return retVal;
        }

        /// <summary>
        /// Compares decoded fields, not raw bytes, so frames that differ only in padding bytes or
        /// slice length are equal. ExceptionCode is fixed for this class, so it never tells two
        /// instances apart.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            var other = obj as AfsReadExceptionLogV1Cm3NvmWriteErrorFrame;
            if (other == null)
                return false;

            return ExceptionCode.Equals(other.ExceptionCode) &&
                Address.Equals(other.Address) &&
                SpaceId.Equals(other.SpaceId) &&
                Retries.Equals(other.Retries) &&
                BootCountValid.Equals(other.BootCountValid) &&
                BootCount.Equals(other.BootCount) &&
                ExceptionCount.Equals(other.ExceptionCount) &&
                UpTime.Equals(other.UpTime) &&
                OnTime.Equals(other.OnTime) &&
                MinVoltage.Equals(other.MinVoltage) &&
                Voltage.Equals(other.Voltage) &&
                DateTime.Equals(other.DateTime);
        }

        public override int GetHashCode()
        {
            // Each field's hash is multiplied by the same 397 and XORed in, so the result does not
            // depend on field order. It uses the same fields as Equals, so equal frames hash
            // alike.
            var hashCode = 0;
            hashCode = hashCode ^ (ExceptionCode.GetHashCode() * 397);
            hashCode = hashCode ^ (Address.GetHashCode() * 397);
            hashCode = hashCode ^ (SpaceId.GetHashCode() * 397);
            hashCode = hashCode ^ (Retries.GetHashCode() * 397);
            hashCode = hashCode ^ (BootCountValid.GetHashCode() * 397);
            hashCode = hashCode ^ (BootCount.GetHashCode() * 397);
            hashCode = hashCode ^ (ExceptionCount.GetHashCode() * 397);
            hashCode = hashCode ^ (UpTime.GetHashCode() * 397);
            hashCode = hashCode ^ (OnTime.GetHashCode() * 397);
            hashCode = hashCode ^ (MinVoltage.GetHashCode() * 397);
            hashCode = hashCode ^ (Voltage.GetHashCode() * 397);
            hashCode = hashCode ^ (DateTime.GetHashCode() * 397);
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadExceptionLogV1Cm3NvmWriteErrorFrame(");
            sb.Append($"ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", Address: {Address}");
            sb.Append($", SpaceId: {SpaceId}");
            sb.Append($", Retries: {Retries}");
            sb.Append($", BootCountValid: {BootCountValid}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ExceptionCount: {ExceptionCount}");
            sb.Append($", UpTime: {UpTime}");
            sb.Append($", OnTime: {OnTime}");
            sb.Append($", MinVoltage: {MinVoltage}");
            sb.Append($", Voltage: {Voltage}");
            // The time is left out of the text when the record held none.
            if (DateTime != null)
                sb.Append($", DateTime: {DateTime}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored segment. For a slice shorter than 40 bytes from ArrayFromBytes, this
        /// is the zero-padded copy rather than the caller's bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// The As* methods return this object for the NvmWriteError frame and base-frame interfaces
        /// and null for every other record kind, so a caller can test for null to find the matching
        /// view.
        /// </summary>
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() { return this; }

        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() { return null; }

        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() { return null; }

        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() { return null; }

        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() { return null; }

        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() { return null; }

        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() { return null; }

        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() { return this; }

        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() { return null; }

        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() { return null; }
    }
}
