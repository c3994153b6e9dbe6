/*
 * Decodes and encodes one 40-byte exception-log record of the double-exception kind in the
 * EzairoCfx group. ToBytes lays out the header, the boot counters, two 24-bit time counters, a
 * 24-bit word holding two 12-bit voltages, and a 32-bit count of seconds from
 * DateTimeElementDefinition.UtcEpoch. FromBytes checks the group and code words and reads those
 * fields back at the same offsets, giving 0 or null when the segment ends early. The constructor
 * decodes, range-checks and keeps the raw segment, while ArrayFromBytes slices a buffer into
 * frames and zero-pads short ones to 40 bytes; equality, hashing and printing use the decoded
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
    /// <summary>
    /// Implements <see cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
    /// </summary>
    internal class AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame : IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame
    {
        /// <inheritdoc />
        public EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.Double;

        /// <summary>
        /// Kept only for GetBytes. It views the caller's array directly unless ArrayFromBytes
        /// substituted a padded copy.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/> class.
        /// </summary>
        /// <param name="rawBytes"></param>
        public AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame(ArraySegment<byte> rawBytes)
        {
            // FromBytes throws PiccoloProtocolCommandException before any field is set if the
            // group or code word is wrong. Short segments instead give zero fields and a null
            // DateTime.
            var (previousExceptionCode, bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, dateTime) = FromBytes(rawBytes);

            this._rawBytes = rawBytes;

            this.PreviousExceptionCode = previousExceptionCode;
            this.BootCountValid = bootCountValid;
            this.BootCount = bootCount;
            this.ExceptionCount = exceptionCount;
            this.UpTime = upTime;
            this.OnTime = onTime;
            this.MinVoltage = minVoltage;
            this.Voltage = voltage;
            this.DateTime = dateTime;

            // The limits follow the widths of the encoded fields: 24 bits give 16777215 for UpTime
            // and OnTime, and 12 bits give 4095 for the two voltages.
            this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte) 0, (byte) 255);
            this.ExceptionCount.ThrowIfOutOfBounds(nameof(this.ExceptionCount), (byte) 0, (byte) 255);
            this.UpTime.ThrowIfOutOfBounds(nameof(this.UpTime), (uint) 0, (uint) 16777215);
            this.OnTime.ThrowIfOutOfBounds(nameof(this.OnTime), (uint) 0, (uint) 16777215);
            this.MinVoltage.ThrowIfOutOfBounds(nameof(this.MinVoltage), (ushort) 0, (ushort) 4095);
            this.Voltage.ThrowIfOutOfBounds(nameof(this.Voltage), (ushort) 0, (ushort) 4095);
        }

        /** custom methods **/

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public EzairoCfxExceptionCodes PreviousExceptionCode { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public bool BootCountValid { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public byte BootCount { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame"/>
        public byte ExceptionCount { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public uint UpTime { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public uint OnTime { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public ushort MinVoltage { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public ushort Voltage { get; }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public DateTimeOffset? DateTime { get; }
        

        /** File level generator custom methods **/

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public static IReadOnlyList<byte> ToBytes(EzairoCfxExceptionCodes previousExceptionCode,
              bool bootCountValid,
              byte bootCount,
              byte exceptionCount,
              uint upTime,
              uint onTime,
              ushort minVoltage,
              ushort voltage,
              DateTimeOffset? dateTime)
        {
            // Offsets written below: 0-1 group, 2-3 code, 4-5 zero, 6-7 previous code, 8-12 zero,
            // 13 flag byte, 14 boot count, 15 exception count, 16 zero, 17-19 UpTime, 20 zero,
            // 21-23 OnTime, 24 zero, 25-27 voltage word, 28-35 zero, 36-39 seconds since UtcEpoch.
            // That is exactly 40 bytes, at the offsets FromBytes reads.
            var builder = new List<byte>();

            builder.AddRange(((int) AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame.ExceptionGroup).ToBigEndianBytes(2));
            builder.AddRange(((int) EzairoCfxExceptionCodes.Double).ToBigEndianBytes(2));
            builder.AddRange(new byte[2]); // ClassState

            // split 32 onto the previous exception code (encoded as 16 bit)
            builder.AddRange(((int) previousExceptionCode).ToBigEndianBytes(2));
            builder.AddRange(new byte[5]); // PrimarySource, Line, Pc

            // bootCount section
            byte bootCountValidMask = 0;
            // Bit 0 of offset 13 carries BootCountValid. The other bits are written as zero and
            // masked off when decoding.
            if (bootCountValid) bootCountValidMask |= (1 << 0);
            
            builder.Add(bootCountValidMask);
            builder.AddRange(bootCount.ToBigEndianBytes(1));

            // exception count section
            builder.AddRange(exceptionCount.ToBigEndianBytes(1));
            builder.Add(0x00); // from tag

            // UpTime takes three bytes at 17-19. Its value is expected within 24 bits,
            // 0..16777215, the range the constructor checks on decoded frames.
            builder.AddRange(upTime.ToBigEndianBytes(3));

            builder.Add(0x00); // reserved space in custom timestamp section

            // OnTime likewise takes three bytes, at 21-23, after the zero byte at 20.
            builder.AddRange(onTime.ToBigEndianBytes(3));

            builder.Add(0x00); // reserved space

            // our little "by hand" serializing code is segmented by 24
            // we should not mix state (minVoltage) and normal data (voltage)
            var voltageData = 0u;
            // Worked example: minVoltage 0x123 and voltage 0x456 give voltageData 0x123456,
            // written as the three bytes at 25-27. FromBytes recovers 0x123 by shifting right 12
            // and 0x456 by masking the low 12 bits. Both inputs are expected within 0..4095 for
            // that round trip.
            voltageData |= (uint) (minVoltage << 12);
            voltageData |= voltage; // mask not needed as it is the last in the sequence

            builder.AddRange(voltageData.ToBigEndianBytes(3));

            // Eight zero bytes fill 28-35 so the timestamp starts at offset 36.
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space
            builder.Add(0x00); // reserved space

            // timestamp - set to epoch if not specified
            if (dateTime == null) dateTime = DateTimeElementDefinition.UtcEpoch;
            // A null dateTime becomes the epoch and so encodes as 0 seconds, which FromBytes turns
            // back into null. The cast to uint drops fractions, so a time 90.7 seconds after the
            // epoch is written as 90 and reads back 0.7 seconds earlier.
            builder.AddRange(((uint) (dateTime.Value - DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            // With every field written, the builder already holds 40 bytes, so nothing is padded
            // here.
            if (builder.Count < 40) builder.AddRange(new byte[40 - builder.Count]);

            return builder;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public static (EzairoCfxExceptionCodes PreviousExceptionCode, bool BootCountValid, byte BootCount,
                byte ExceptionCount, uint UpTime, uint OnTime, ushort MinVoltage, ushort Voltage, DateTimeOffset? DateTime)
            FromBytes(
                ArraySegment<byte> bytes)
        {
            // The segment must hold at least the four bytes read by these two checks. A wrong
            // group or code word throws PiccoloProtocolCommandException.
            if ((ExceptionGroups) bytes.GetUInt16(0) != AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame.ExceptionGroup) throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
            if ((EzairoCfxExceptionCodes) bytes.GetUInt16(0 + 2) != EzairoCfxExceptionCodes.Double) throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");

            // use upper 16 bits of PrimarySourceLineNumber as the exception code
            var previousExceptionCode = bytes.Count < 8 ? 0 : bytes.GetUInt16(0 + 6);

            // Each later field falls back to 0 or false unless the segment reaches past it: the
            // flag needs 14 bytes, the boot count 15, the exception count 16, UpTime 20 and OnTime
            // 24.
            var bootCountValid = bytes.Count >= 14 && (bytes.Array[bytes.Offset + 0 + 13] & (1 << 0)) != 0;
            var bootCount = bytes.Count < 15 ? (byte) 0 : bytes.Array[bytes.Offset + 0 + 14];
            var exceptionCount = bytes.Count < 16 ? (byte) 0 : bytes.Array[bytes.Offset + 0 + 15];
            var upTime = bytes.Count < 20 ? (uint) 0 : bytes.GetUInt24(0 + 17);
            var onTime = bytes.Count < 24 ? (uint) 0 : bytes.GetUInt24(0 + 21);

            #region Voltage Handling

            // The voltage word at 25-27 holds minVoltage in its upper 12 bits and voltage in the
            // lower 12. For example, a raw 0x0FA064 gives minVoltage 0x0FA (250) and voltage 0x064
            // (100).
            var rawVoltage = bytes.Count < 27 ? 0u : bytes.GetUInt24(0 + 25);
            var minVoltage = (ushort) (rawVoltage >> 12);
            var voltage = (ushort) (bytes.Count < 28 ? 0u : rawVoltage & (0x00000FFF));

            #endregion

            // patchnote - some firmware registers didn't exist in a corner case, so skip populating this field if so
            DateTimeOffset? dateTime;
            // A segment shorter than 40 bytes cannot hold the timestamp at 36-39, so DateTime is
            // left null.
            if (bytes.Count < 40) dateTime = null;
            else
            {
                dateTime = DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0 + 36));
                // A stored value of 0 seconds means no timestamp: it decodes to the epoch, which
                // is mapped to null, matching how ToBytes writes a null DateTime. Frames of 36
                // bytes or fewer padded by ArrayFromBytes end this way, since their timestamp
                // bytes are all zero.
                if (dateTime == DateTimeElementDefinition.UtcEpoch) dateTime = null;
            }


            // The previous code is cast to EzairoCfxExceptionCodes only here, so a 16-bit value
            // with no matching member passes through unchanged.
            return ((EzairoCfxExceptionCodes) previousExceptionCode, bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, dateTime);
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame"/>
        public static IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes,
            ushort numBytesPerFrame)
        {
            // Only whole frames are built: 130 bytes at 40 per frame gives 3 frames, and the last
            // 10 bytes are ignored. A numBytesPerFrame of 0 throws DivideByZeroException.
            var result = new AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame[bytes.Count / numBytesPerFrame];
            var ix = 0;
            for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
            {
                // If there are not enough bytes to process a full additional message - skip the rest.
                if (bytes.Count - i < numBytesPerFrame) break;

                ArraySegment<byte> msgBytes;

                // pad to 40 bytes if it's too short
                if (numBytesPerFrame < 40)
                {
                    // Short frames are copied into a zeroed 40-byte buffer so every field offset
                    // exists. With 28-byte frames, the time counters and voltages decode normally,
                    // while DateTime comes out null from the zero timestamp bytes.
                    var bytesCopy = new byte[40];
                    Array.Copy(bytes.Array, bytes.Offset + i, bytesCopy, 0, numBytesPerFrame);
                    msgBytes = new ArraySegment<byte>(bytesCopy);
                }
                else
                {
                    // Frames of 40 bytes or more share the caller's array without copying, so
                    // later changes to that array show through GetBytes.
                    msgBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
                }

                result[ix++] =
                    new AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame(msgBytes);
            }

            return result;
        }

        /***********************************************************************/
        /* Implement remaining interface properties and methods from generated */
        /***********************************************************************/
        #region IAfsReadExceptionLogV1DefaultRecordFrame+

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame other))
                return false;

            // Compares decoded fields only, not raw bytes. DateTime compares as a nullable, so two
            // frames without a timestamp are equal on that field.
            return ExceptionCode.Equals(other.ExceptionCode) &&
                   PreviousExceptionCode.Equals(other.PreviousExceptionCode) &&
                   BootCountValid.Equals(other.BootCountValid) &&
                   BootCount.Equals(other.BootCount) &&
                   ExceptionCount.Equals(other.ExceptionCount) &&
                   UpTime.Equals(other.UpTime) &&
                   OnTime.Equals(other.OnTime) &&
                   MinVoltage.Equals(other.MinVoltage) &&
                   Voltage.Equals(other.Voltage) &&
                   DateTime.Equals(other.DateTime);
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Uses the same order-independent XOR of 397 multiples over the fields Equals
                // uses. A null DateTime contributes 0.
                hashCode ^= ExceptionCode.GetHashCode() * 397;
                hashCode ^= PreviousExceptionCode.GetHashCode() * 397;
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

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame(");

            sb.Append($"ExceptionGroup: {ExceptionGroup}");
            sb.Append($", ExceptionCode: {ExceptionCode}");
            sb.Append($", PreviousExceptionCode: {PreviousExceptionCode}");
            sb.Append($", BootCountValid: {BootCountValid}");
            sb.Append($", BootCount: {BootCount}");
            sb.Append($", ExceptionCount: {ExceptionCount}");
            sb.Append($", UpTime: {UpTime}");
            sb.Append($", OnTime: {OnTime}");
            sb.Append($", MinVoltage: {MinVoltage}");
            sb.Append($", Voltage: {Voltage}");
            // DateTime is printed only when present, so frames without a timestamp omit that
            // entry.
            if (DateTime != null) sb.Append($", DateTime: {DateTime}");

            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the stored segment, not a re-encoding. For frames widened by ArrayFromBytes,
            // that is the 40-byte padded copy.
            return this._rawBytes;
        }
        

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame()
        {
            // Returns this from its own frame and base-frame accessors and null from every other
            // record kind, so callers detect the kind with a null test.
            return this;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame()
        {
            return null;
        }


        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame()
        {
            return this;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame()
        {
            return null;
        }

        /// <inheritdoc cref="IAfsReadExceptionLogV1DefaultRecordFrame" />
        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame()
        {
            return null;
        }

        #endregion
    }
}
