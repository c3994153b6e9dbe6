/*
 * Decodes and encodes one 40-byte QP exception record of an exception log, whose first four bytes
 * must hold the big-endian values 32 and 4. The constructor hands its segment to FromBytes, keeps
 * the segment for GetBytes, copies the decoded tuple into read-only properties and then
 * range-checks them. ToBytes writes the same layout at the same offsets that FromBytes reads.
 * ArrayFromBytes cuts a longer buffer into fixed-size frames and builds one record per frame,
 * zero-padding short frames to 40 bytes first. The As* methods let callers holding the shared
 * interface pick out this record kind: only the two QP exception casts return the instance, and
 * the rest return null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [PublicAPI]
    internal class AfsReadExceptionLogV1QpExceptionRecordFrame : IAfsReadExceptionLogV1QpExceptionRecordFrame
    {
        // Backing store of the byte array that this class is based on.
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Fixed for every instance rather than read from the bytes; FromBytes only checks that
        /// bytes 2-3 hold 4. Equals and GetHashCode still include it.
        /// </summary>
        public EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;

        /// <summary>
        /// Static, so it is shared by all records and left out of Equals and GetHashCode, but
        /// ToString prints it.
        /// </summary>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;

        /// <summary>
        /// Decoding runs before any state is stored, so a header mismatch thrown by FromBytes
        /// leaves no partly built instance.
        /// </summary>
        public AfsReadExceptionLogV1QpExceptionRecordFrame([NotNull] ArraySegment<byte> rawBytes)
        {
            (EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime) = FromBytes(rawBytes);

            // Kept as the caller's segment, not a copy, so GetBytes reflects later changes to the
            // underlying array.
            _rawBytes = rawBytes;

            QpExceptionType = qpExceptionType;
            QpExceptionCode = qpExceptionCode;
            BootCountValid = bootCountValid;
            BootCount = bootCount;
            ExceptionCount = exceptionCount;
            UpTime = upTime;
            OnTime = onTime;
            MinVoltage = minVoltage;
            Voltage = voltage;
            Queue = queue;
            Signal = signal;
            DateTime = dateTime;

            // The bounds mirror the field widths in the wire layout: 24 bits for UpTime and
            // OnTime, 12 bits for MinVoltage and Voltage, and the full type width for the rest.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(QpExceptionCode, nameof(QpExceptionCode), (ushort)0, (ushort)0xFFFF);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, nameof(BootCount), (byte)0, (byte)0xFF);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ExceptionCount, nameof(ExceptionCount), (byte)0, (byte)0xFF);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(UpTime, nameof(UpTime), 0u, 0xFFFFFFu);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(OnTime, nameof(OnTime), 0u, 0xFFFFFFu);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(MinVoltage, nameof(MinVoltage), (ushort)0, (ushort)0xFFF);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Voltage, nameof(Voltage), (ushort)0, (ushort)0xFFF);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Queue, nameof(Queue), 0u, 0xFFFFFFFFu);

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Signal, nameof(Signal), (ushort)0, (ushort)0xFFFF);
        }

        /// <summary>
        /// Return QP Exception Type as EzairoCm3QpExceptionTypes
        /// </summary>
        public EzairoCm3QpExceptionTypes QpExceptionType { get; }

        public ushort QpExceptionCode { get; }

        public bool BootCountValid { get; }

        public byte BootCount { get; }

        public byte ExceptionCount { get; }

        /// <summary>
        /// Crash Time (in seconds)
        /// </summary>
        public uint UpTime { get; }

        /// <summary>
        /// CFx On Time of previous boot at the time of the exception
        /// </summary>
        public uint OnTime { get; }

        public ushort MinVoltage { get; }

        public ushort Voltage { get; }

        public uint Queue { get; }

        public ushort Signal { get; }

        /// <summary>
        /// Date/Time of the exception
        /// </summary>
        [CanBeNull]
        public DateTimeOffset? DateTime { get; }

        /// <summary>
        /// Builds the 40-byte wire form. Each width passed to ToBigEndianBytes and each zero byte
        /// puts a field at the offset FromBytes reads, so changing one side needs the matching
        /// change in the other.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime)
        {
            var result = new List<byte>();

            // Header values that FromBytes requires: 32 in bytes 0-1 and 4 in bytes 2-3, followed
            // by four zero bytes.
            result.AddRange(32.ToBigEndianBytes(2));

            result.AddRange(4.ToBigEndianBytes(2));

            result.AddRange(new byte[4]);

            result.AddRange(((int)qpExceptionType).ToBigEndianBytes(2));

            result.AddRange(qpExceptionCode.ToBigEndianBytes(2));

            // Byte 12 is zero, and byte 13 carries flags with BootCountValid in bit 0, which
            // FromBytes tests with mask 1.
            result.Add(new byte());

            byte flags = new byte();
            if (bootCountValid)
            {
                flags |= 1 << 0;
            }
            result.Add(flags);

            result.AddRange(bootCount.ToBigEndianBytes(1));

            result.AddRange(exceptionCount.ToBigEndianBytes(1));

            result.Add(new byte());

            // UpTime fills bytes 17-19 after a zero byte at 16, and OnTime fills bytes 21-23 after
            // a zero byte at 20; only 24 bits of each are written, matching the 0xFFFFFF bound.
            result.AddRange(upTime.ToBigEndianBytes(3));

            result.Add(new byte());

            result.AddRange(onTime.ToBigEndianBytes(3));

            result.Add(new byte());

            // MinVoltage goes in the upper 12 bits and Voltage in the lower 12 bits of a 24-bit
            // word at bytes 25-27: minVoltage 0x123 with voltage 0x456 gives 0x12 0x34 0x56.
            uint voltages = new uint();
            voltages |= (uint)minVoltage << (int)12;
            voltages |= voltage;
            result.AddRange(voltages.ToBigEndianBytes(3));

            result.AddRange(queue.ToBigEndianBytes(4));

            result.AddRange(new byte[2]);

            result.AddRange(signal.ToBigEndianBytes(2));

            // Written as whole seconds since DateTimeElementDefinition.UtcEpoch, truncated to a
            // uint, in bytes 36-39. A null dateTime is written as the epoch itself, that is 0,
            // which FromBytes maps back to null.
            result.AddRange(((uint)(dateTime ?? DateTimeElementDefinition.UtcEpoch).Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));

            //Pad with fill bytes
            if (result.Count < 40)
            {
                result.AddRange(new byte[40 - result.Count]);
            }

            return result;
        }

        /// <summary>
        /// Reads each big-endian field at a fixed offset only when bytes.Count reaches that field's
        /// own threshold and otherwise uses the default, so a truncated record still decodes its
        /// leading fields. The offset sums spell out the layout field by field: for UpTime,
        /// 4+4+2+2+1+1+1+1+1 gives 17.
        /// </summary>
        public static (EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes)
        {
            // Bytes 0-1 must be 32 and bytes 2-3 must be 4, otherwise the frame is rejected before
            // any field is read.
            if (bytes.GetUInt16(0, isBigEndian: true) != 32)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            }
            if (bytes.GetUInt16(0 + 2, isBigEndian: true) != 4)
            {
                throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
            }
            var qp_exception_type = (EzairoCm3QpExceptionTypes)(bytes.Count < 10 ? default(int) : bytes.GetUInt16(0 + 4 + 4, isBigEndian: true));
            ushort qp_exception_code = (bytes.Count < 12 ? default(ushort) : bytes.GetUInt16(0 + 4 + 4 + 2, isBigEndian: true));
            // Bit 0 of byte 13, and false when the segment is too short to include that byte.
            bool boot_count_valid = (bytes.Count >= 14 && (bytes.Array[bytes.Offset + (13 - 0)] & (1 << (0)))!= 0);
            byte boot_count = (bytes.Count < 15 ? default(byte) : bytes.Array[bytes.Offset + (14 - 0)]);
            byte exception_count = (bytes.Count < 16 ? default(byte) : bytes.Array[bytes.Offset + (15 - 0)]);
            uint upTime = (bytes.Count < 20 ? default(uint) : bytes.GetUInt24(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1, isBigEndian: true));
            uint onTime = (bytes.Count < 24 ? default(uint) : bytes.GetUInt24(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1, isBigEndian: true));
            // Both voltages come from the same 24-bit word at bytes 25-27. Masking with 0xFFF000
            // and shifting by 12 keeps the upper 12 bits for MinVoltage, and masking with 0xFFF
            // keeps the lower 12 bits for Voltage.
            ushort minVoltageOffset16bit = (ushort)(bytes.Count < 27 ? default(uint) : (bytes.GetUInt24(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1 + 3 + 1, isBigEndian: true) & 0xFFF000u) >> 12);
            ushort voltageOffset16bit = (ushort)(bytes.Count < 28 ? default(uint) : (bytes.GetUInt24(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1 + 3 + 1, isBigEndian: true) & 0xFFFu));
            uint queue = (bytes.Count < 32 ? default(uint) : bytes.GetUInt32(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1 + 3 + 1 + 3, isBigEndian: true));
            // Bytes 32-33 are skipped, so Signal starts at offset 34.
            ushort signal = (bytes.Count < 36 ? default(ushort) : bytes.GetUInt16(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1 + 3 + 1 + 3 + 4 + 2, isBigEndian: true));
            // Unsigned seconds since UtcEpoch in bytes 36-39; a segment shorter than 40 bytes
            // yields null.
            DateTimeOffset? date_time = (bytes.Count < 40 ? (DateTimeOffset?)null : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0 + 4 + 4 + 2 + 2 + 1 + 1 + 1 + 1 + 1 + 3 + 1 + 3 + 1 + 3 + 4 + 2 + 2, isBigEndian: true)));
            // A stored value of zero seconds decodes to the epoch and is treated as no date, which
            // matches how ToBytes encodes a null dateTime.
            if ((DateTimeOffset?)date_time == DateTimeElementDefinition.UtcEpoch)
            {
                date_time = (DateTimeOffset?)null;
            }

            return (qp_exception_type, qp_exception_code, boot_count_valid, boot_count, exception_count, upTime, onTime, minVoltageOffset16bit, voltageOffset16bit, queue, signal, date_time);
        }

        /// <summary>
        /// Splits bytes into consecutive frames of numBytesPerFrame bytes and decodes each one. The
        /// array length is Count / numBytesPerFrame, so 100 bytes at 40 per frame yield 2 records
        /// and the last 20 bytes are ignored. A numBytesPerFrame of 0 fails at that division.
        /// </summary>
        public static IAfsReadExceptionLogV1QpExceptionRecordFrame[] ArrayFromBytes([NotNull] ArraySegment<byte> bytes, ushort numBytesPerFrame)
        {
            var result = new AfsReadExceptionLogV1QpExceptionRecordFrame[bytes.Count / numBytesPerFrame];
            var index = 0;
            int i;
            ArraySegment<byte> thisSlice;
            for (i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // Matches the integer division that sized the array, so index never runs past its
                // end.
                if (bytes.Count - i < numBytesPerFrame)
                {
                    // Less than a full record, probably padding.  Stop processing here
                    break;
                }

                // Frames shorter than the 40-byte layout are copied into a zero-filled 40-byte
                // buffer so that the trailing fields decode as zero. With 32-byte frames, Queue is
                // kept, Signal is 0 and DateTime is null. Such records own their copy, and
                // GetBytes returns all 40 bytes.
                if (numBytesPerFrame < 40)
                {
                    var bytesPadded = new byte[40];
                    System.Array.Copy(bytes.Array, bytes.Offset + i, bytesPadded, 0, numBytesPerFrame);

                    thisSlice = new ArraySegment<byte>(bytesPadded);
                }
                else
                {
                    // Full-size or longer frames share the caller's array without copying, and
                    // FromBytes ignores any bytes past 40 in a frame.
                    thisSlice = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                result[index++] = new AfsReadExceptionLogV1QpExceptionRecordFrame(thisSlice);
            }

            return result;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is AfsReadExceptionLogV1QpExceptionRecordFrame other)
            {
                // Compares every instance property, including the fixed ExceptionCode. Two null
                // DateTime values count as equal.
                return Equals(ExceptionCode, other.ExceptionCode) && Equals(QpExceptionType, other.QpExceptionType) && Equals(QpExceptionCode, other.QpExceptionCode) && Equals(BootCountValid, other.BootCountValid) && Equals(BootCount, other.BootCount) && Equals(ExceptionCount, other.ExceptionCount) && Equals(UpTime, other.UpTime) && Equals(OnTime, other.OnTime) && Equals(MinVoltage, other.MinVoltage) && Equals(Voltage, other.Voltage) && Equals(Queue, other.Queue) && Equals(Signal, other.Signal) && Equals(DateTime, other.DateTime);
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // XORs each property's hash scaled by 397 over the same properties Equals
                // compares, so equal records hash equally; unchecked lets the multiplications
                // wrap.
                int hashCode = 0;
                hashCode = hashCode ^ (ExceptionCode.GetHashCode() * 397);
                hashCode = hashCode ^ (QpExceptionType.GetHashCode() * 397);
                hashCode = hashCode ^ (QpExceptionCode.GetHashCode() * 397);
                hashCode = hashCode ^ (BootCountValid.GetHashCode() * 397);
                hashCode = hashCode ^ (BootCount.GetHashCode() * 397);
                hashCode = hashCode ^ (ExceptionCount.GetHashCode() * 397);
                hashCode = hashCode ^ (UpTime.GetHashCode() * 397);
                hashCode = hashCode ^ (OnTime.GetHashCode() * 397);
                hashCode = hashCode ^ (MinVoltage.GetHashCode() * 397);
                hashCode = hashCode ^ (Voltage.GetHashCode() * 397);
                hashCode = hashCode ^ (Queue.GetHashCode() * 397);
                hashCode = hashCode ^ (Signal.GetHashCode() * 397);
                hashCode = hashCode ^ (DateTime.GetHashCode() * 397);
                return hashCode;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadExceptionLogV1QpExceptionRecordFrame(");
            sb.Append($"ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpExceptionCode: {QpExceptionCode}");
            sb.Append($", BootCountValid: {BootCountValid}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ExceptionCount: {ExceptionCount}");
            sb.Append($", UpTime: {UpTime}");
            sb.Append($", OnTime: {OnTime}");
            sb.Append($", MinVoltage: {MinVoltage}");
            sb.Append($", Voltage: {Voltage}");
            sb.Append($", Queue: {Queue}");
            sb.Append($", Signal: {Signal}");
            // DateTime is left out, rather than printed as empty, when no date was decoded.
            if (DateTime != null)
            {
                sb.Append($", DateTime: {DateTime}");
            }

            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the segment passed to the constructor, or the padded 40-byte copy made by
            // ArrayFromBytes.
            return _rawBytes;
        }

        /// <summary>
        /// This method and AsQpExceptionRecordBaseFrame return the instance, and every other As*
        /// method returns null, so callers holding the shared interface tell the record kind by a
        /// non-null result.
        /// </summary>
        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame()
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

        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame()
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

        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame()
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

        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame()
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
    }
}
