/*
 * Parses and builds one 40-byte big-endian exception-log record whose header holds the values 32,
 * 4 and 1 at bytes 0-1, 2-3 and 8-9. The constructor runs FromBytes on a segment, keeps that
 * segment for GetBytes, and then range-checks the parsed fields. ToBytes writes the same fields
 * back at the offsets FromBytes reads. ArrayFromBytes cuts a buffer into fixed-size records and
 * zero-pads short ones to 40 bytes before building each frame. Equality, hashing and ToString all
 * work on the parsed properties, and the As* methods hand back either this object or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// A EGM reports QP exception using this record (EXC).
    /// </summary>
    public interface IAfsReadExceptionLogV1QpErrorRecordFrame : IAfsReadExceptionLogV1QpErrorRecordBaseFrame
    {
    }

    /// <summary>
    /// A EGM reports QP exception using this record (EXC).
    /// </summary>
    internal class AfsReadExceptionLogV1QpErrorRecordFrame : IAfsReadExceptionLogV1QpErrorRecordFrame, IAfsReadExceptionLogV1QpErrorRecordBaseFrame, IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        /// <summary>
        /// Segment handed to the constructor and returned unchanged by GetBytes. It is the input
        /// that was parsed, not bytes rebuilt through ToBytes; when ArrayFromBytes padded a short
        /// record, it is the 40-byte copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Fixed for every instance; ToBytes and FromBytes use literal header values rather than
        /// these two properties.
        /// </summary>
        public EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;
        public EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.ErrorId;

        public AfsReadExceptionLogV1QpErrorRecordFrame(ArraySegment<byte> rawBytes)
        {
            // Parsing runs before anything is assigned, so a header mismatch throws
            // PiccoloProtocolCommandException and no frame is created.
            var frameValues = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            
            Filename = frameValues.filename;
            QpErrorId = frameValues.qpErrorId;
            BootCountValid = frameValues.bootCountValid;
            BootCount = frameValues.bootCount;
            ExceptionCount = frameValues.exceptionCount;
            UpTime = frameValues.upTime;
            OnTime = frameValues.onTime;
            MinVoltage = frameValues.minVoltage;
            Voltage = frameValues.voltage;
            Queue = frameValues.queue;
            Signal = frameValues.signal;
            DateTime = frameValues.dateTime;
            // Each range matches the field's width in the record: 24 bits for UpTime and OnTime,
            // 12 bits for each voltage, and the full type range elsewhere. FromBytes masks both
            // voltages to 12 bits, so those two checks pass for any input. QpErrorId,
            // BootCountValid and DateTime are not checked.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Filename, nameof(Filename), (uint)0, (uint)4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ExceptionCount, nameof(ExceptionCount), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(UpTime, nameof(UpTime), (uint)0, (uint)16777215);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(OnTime, nameof(OnTime), (uint)0, (uint)16777215);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MinVoltage, nameof(MinVoltage), (ushort)0, (ushort)4095);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Voltage, nameof(Voltage), (ushort)0, (ushort)4095);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Queue, nameof(Queue), (uint)0, (uint)4294967295);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Signal, nameof(Signal), (ushort)0, (ushort)65535);
        }

        public uint Filename { get; }

        /// <summary>
        /// Cast from bytes 10-11 with no test that the number is a defined QpErrorIds member.
        /// </summary>
        public QpErrorIds QpErrorId { get; }

        /// <summary>
        /// Bit 0 of byte 13. The other bits of that byte are ignored on read and written as zero.
        /// </summary>
        public bool BootCountValid { get; }

        public byte BootCount { get; }

        public byte ExceptionCount { get; }

        public uint UpTime { get; }

        public uint OnTime { get; }

        public ushort MinVoltage { get; }

        public ushort Voltage { get; }

        public uint Queue { get; }

        public ushort Signal { get; }

        /// <summary>
        /// Null when the record is shorter than 40 bytes or its seconds field is zero, which lands
        /// exactly on UtcEpoch.
        /// </summary>
        public DateTimeOffset? DateTime { get; }


        /// <summary>
        /// Converts object to list of bytes in big-endian.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint filename, QpErrorIds qpErrorId, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime)
        {
            // Layout by byte offset: 0-1 group 32, 2-3 code 4, 4-7 filename, 8-9 type 1, 10-11
            // qpErrorId, 12 zero, 13 flag bit, 14 bootCount, 15 exceptionCount, 16 zero, 17-19
            // upTime, 20 zero, 21-23 onTime, 24 zero, 25-27 packed voltages, 28-31 queue, 32-33
            // zero, 34-35 signal, and 36-39 seconds since UtcEpoch.
            var listToBeReturned = new List<byte>();
            listToBeReturned.AddRange(32.ToBigEndianBytes(2));
            listToBeReturned.AddRange(4.ToBigEndianBytes(2));
            listToBeReturned.AddRange(filename.ToBigEndianBytes(4));
            listToBeReturned.AddRange(1.ToBigEndianBytes(2));
            listToBeReturned.AddRange(((int)qpErrorId).ToBigEndianBytes(2));
            listToBeReturned.Add(0);
            byte loc_Qperrorrecord_Bootcountvalidandspare1Byte13_4 = 0;
            loc_Qperrorrecord_Bootcountvalidandspare1Byte13_4 |= (byte)((bootCountValid ? (byte)1 : (byte)0) << 0);
            listToBeReturned.Add(loc_Qperrorrecord_Bootcountvalidandspare1Byte13_4);
            listToBeReturned.AddRange(bootCount.ToBigEndianBytes(1));
            listToBeReturned.AddRange(exceptionCount.ToBigEndianBytes(1));
            listToBeReturned.Add(0);
            // Three bytes, the same 24-bit width that the constructor's UpTime check allows.
            listToBeReturned.AddRange(upTime.ToBigEndianBytes(3));
            listToBeReturned.Add(0);
            listToBeReturned.AddRange(onTime.ToBigEndianBytes(3));
            listToBeReturned.Add(0);
            uint loc_Qperrorrecord_Minvoltageandvoltage = 0;
            // Packs minVoltage into the upper 12 bits and voltage into the lower 12 bits of one
            // 24-bit word. For example, minVoltage 3300 (0xCE4) and voltage 3250 (0xCB2) give
            // 0xCE4CB2, which is written as CE 4C B2.
            loc_Qperrorrecord_Minvoltageandvoltage |= (uint)(minVoltage << 12);
            loc_Qperrorrecord_Minvoltageandvoltage |= (uint)(voltage << 0);
            listToBeReturned.AddRange(loc_Qperrorrecord_Minvoltageandvoltage.ToBigEndianBytes(3));
            listToBeReturned.AddRange(queue.ToBigEndianBytes(4));
            listToBeReturned.AddRange(new byte[2]);
            listToBeReturned.AddRange(signal.ToBigEndianBytes(2));
            // A null dateTime is written as the epoch itself, so the four seconds bytes are zero.
            // FromBytes turns that zero back into null, so null survives a round trip.
            dateTime = dateTime ?? DateTimeElementDefinition.UtcEpoch;
            // Whole seconds since UtcEpoch; the cast drops any fractional second.
            listToBeReturned.AddRange(((uint)(dateTime - DateTimeElementDefinition.UtcEpoch).Value.TotalSeconds).ToBigEndianBytes(4));
            // The fields above add up to exactly 40 bytes, so with this layout nothing is added
            // here. The check only guarantees the output is at least 40 bytes long.
            if (listToBeReturned.Count < 40)
            {
                listToBeReturned.AddRange(new byte[40 - listToBeReturned.Count]);
            }
            return listToBeReturned;
        }

        /// <summary>
        /// Convert bytes to values
        /// </summary>
        public static (uint filename, QpErrorIds qpErrorId, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes)
        {
            // These three header checks read at fixed offsets with no length test, unlike the
            // fields below. They expect the segment to reach at least byte 9.
            if (bytes.GetUInt16(byteIndex: 0, isBigEndian: true) != 32)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value", null);
            }
            if (bytes.GetUInt16(byteIndex: 2, isBigEndian: true) != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value", null);
            }
            // Each field below falls back to zero, false or null when the segment ends before it,
            // so a truncated record parses with its trailing fields defaulted.
            uint locFilename = bytes.Count < 8 ? 0 : bytes.GetUInt32(byteIndex: 4, isBigEndian: true);
            if (bytes.GetUInt16(byteIndex: 8, isBigEndian: true) != 1)
            {
                throw new PiccoloProtocolCommandException("Unexpected qpExceptionType value", null);
            }
            var locQperrorid = (QpErrorIds)(bytes.Count < 12 ? 0 : bytes.GetUInt16(byteIndex: 10, isBigEndian: true));
            bool locBootcountvalid = bytes.Count >= 14 ? (bytes.Array[bytes.Offset + 13] & ((byte)1)) != (byte)0 : false;
            byte locBootcount = bytes.Count < 15 ? (byte)0 : bytes.Array[bytes.Offset + 14];
            byte locExceptioncount = bytes.Count < 16 ? (byte)0 : bytes.Array[bytes.Offset + 15];
            uint locUptime = bytes.Count < 20 ? 0 : bytes.GetUInt24(byteIndex: 17, isBigEndian: true);
            uint locOntime = bytes.Count < 24 ? 0 : bytes.GetUInt24(byteIndex: 21, isBigEndian: true);
            var locQperrorrecordMinvoltageandvoltage = bytes.Count < 27 ? (ushort)0 : bytes.GetUInt24(byteIndex: 25, isBigEndian: true);
            // Reverses the packing in ToBytes. 16773120 is 0xFFF000, the upper 12 bits, which are
            // shifted down to give minVoltage; 4095 keeps the lower 12 bits for voltage. With CE
            // 4C B2 this gives 3300 and 3250.
            ushort locMinvoltage = (ushort)((locQperrorrecordMinvoltageandvoltage & 16773120) >> 12);
            ushort locVoltage = (ushort)(locQperrorrecordMinvoltageandvoltage & 4095);
            uint locQueue = bytes.Count < 32 ? 0 : bytes.GetUInt32(byteIndex: 28, isBigEndian: true);
            // Bytes 32-33 are skipped as padding.
            ushort locSignal = bytes.Count < 36 ? (ushort)0 : bytes.GetUInt16(byteIndex: 34, isBigEndian: true);
            // A zero seconds value equals UtcEpoch and is mapped to null, the same encoding
            // ToBytes writes for a null dateTime.
            DateTimeOffset? locDatetime = bytes.Count < 40 ? (DateTimeOffset?)null : (DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(byteIndex: 36, isBigEndian: true))) is var value && value == DateTimeElementDefinition.UtcEpoch ? (DateTimeOffset?)null : (DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(byteIndex: 36, isBigEndian: true)));
            return (filename: locFilename, qpErrorId: locQperrorid, bootCountValid: locBootcountvalid, bootCount: locBootcount, exceptionCount: locExceptioncount, upTime: locUptime, onTime: locOntime, minVoltage: locMinvoltage, voltage: locVoltage, queue: locQueue, signal: locSignal, dateTime: locDatetime);
       }

        /// <summary>
        /// Convert bytes to array of values
        /// </summary>
        public static IAfsReadExceptionLogV1QpErrorRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            // Integer division drops a trailing partial record. For example, 90 bytes at 40 per
            // record give 2 frames, and the last 10 bytes are ignored. A numBytesPerFrame of 0
            // throws DivideByZeroException.
            var frames = new AfsReadExceptionLogV1QpErrorRecordFrame[bytes.Count / numBytesPerFrame];
            int index = 0;
            for (int offset = 0; offset < bytes.Count; offset += numBytesPerFrame)
            {
                // Stops at the trailing partial record, so the loop never indexes past the array
                // sized above.
                if (bytes.Count - offset < numBytesPerFrame)
                {
                    break;
                }
                ArraySegment<byte> array;
                // Records shorter than 40 bytes are copied into a fresh zeroed 40-byte buffer, so
                // FromBytes reads zeros for the missing tail; for example, 36-byte records parse
                // with DateTime null. Longer records are wrapped in place, and FromBytes reads
                // nothing past byte 39.
                if (numBytesPerFrame < 40)
                {
                    byte[] second = new byte[40];
                    Array.Copy(bytes.Array, bytes.Offset + offset, second, 0, numBytesPerFrame);
                    array = new ArraySegment<byte>(second);
                }
                else
                {
                    array = new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, numBytesPerFrame);
                }

                frames[index++] = new AfsReadExceptionLogV1QpErrorRecordFrame(array);
            }

            return frames;
        }

        /// <summary>
        /// Static, so every instance shares it. It is left out of Equals and GetHashCode but is
        /// printed by ToString.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadExceptionLogV1QpErrorRecordFrame frame)) return false;
            // Compares every parsed instance property but not the raw bytes. Two records that
            // differ only in zero-padding bytes or in bits 1-7 of byte 13 are therefore equal.
            return 
                Equals(ExceptionCode, frame.ExceptionCode) &&
                Equals(Filename, frame.Filename) &&
                Equals(QpExceptionType, frame.QpExceptionType) &&
                Equals(QpErrorId, frame.QpErrorId) &&
                Equals(BootCountValid, frame.BootCountValid) &&
                Equals(BootCount, frame.BootCount) &&
                Equals(ExceptionCount, frame.ExceptionCount) &&
                Equals(UpTime, frame.UpTime) &&
                Equals(OnTime, frame.OnTime) &&
                Equals(MinVoltage, frame.MinVoltage) &&
                Equals(Voltage, frame.Voltage) &&
                Equals(Queue, frame.Queue) &&
                Equals(Signal, frame.Signal) &&
                Equals(DateTime, frame.DateTime);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Each term is a property hash multiplied by 397 and combined with XOR. The same
                // properties are used as in Equals, so equal frames get equal hashes.
                hashCode = hashCode ^ ExceptionCode.GetHashCode() * 397;
                hashCode = hashCode ^ Filename.GetHashCode() * 397;
                hashCode = hashCode ^ QpExceptionType.GetHashCode() * 397;
                hashCode = hashCode ^ QpErrorId.GetHashCode() * 397;
                hashCode = hashCode ^ BootCountValid.GetHashCode() * 397;
                hashCode = hashCode ^ BootCount.GetHashCode() * 397;
                hashCode = hashCode ^ ExceptionCount.GetHashCode() * 397;
                hashCode = hashCode ^ UpTime.GetHashCode() * 397;
                hashCode = hashCode ^ OnTime.GetHashCode() * 397;
                hashCode = hashCode ^ MinVoltage.GetHashCode() * 397;
                hashCode = hashCode ^ Voltage.GetHashCode() * 397;
                hashCode = hashCode ^ Queue.GetHashCode() * 397;
                hashCode = hashCode ^ Signal.GetHashCode() * 397;
                hashCode = hashCode ^ DateTime.GetHashCode() * 397;
                return hashCode;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("AfsReadExceptionLogV1QpErrorRecordFrame(");
            stringBuilder.Append($"ExceptionGroup: {ExceptionGroup}");
            stringBuilder.Append($", ExceptionCode: {ExceptionCode}");
            stringBuilder.Append($", Filename: {Filename}");
            stringBuilder.Append($", QpExceptionType: {QpExceptionType}");
            stringBuilder.Append($", QpErrorId: {QpErrorId}");
            stringBuilder.Append($", BootCountValid: {BootCountValid}");
            stringBuilder.Append($", BootCount: {BootCount}");
            stringBuilder.Append($", ExceptionCount: {ExceptionCount}");
            stringBuilder.Append($", UpTime: {UpTime}");
            stringBuilder.Append($", OnTime: {OnTime}");
            stringBuilder.Append($", MinVoltage: {MinVoltage}");
            stringBuilder.Append($", Voltage: {Voltage}");
            stringBuilder.Append($", Queue: {Queue}");
            stringBuilder.Append($", Signal: {Signal}");
            // DateTime is left out of the text when null, which covers both short records and a
            // zero timestamp.
            if (DateTime != null) stringBuilder.Append($", DateTime: {DateTime}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the constructor's segment, which can differ from ToBytes output in padding bytes
        /// and spare bits.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Only this accessor and AsQpErrorRecordBaseFrame return the object; every other As*
        /// accessor returns null, so callers can test the record kind without a cast.
        /// </summary>
        public Piccolo.Generated.IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() => this;

        public Piccolo.Generated.IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() => this;

        public Piccolo.Generated.IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() => null;

        public Piccolo.Generated.IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() => null;

    }
}
