/*
 * Parses and builds one 40-byte exception-log record whose header holds the constants 32 and 4 at
 * offsets 0 and 2. FromBytes checks that header and a zero word at offset 8, then decodes the
 * remaining fields at fixed offsets; the constructor stores them in read-only properties and
 * range-checks the packed ones. ToBytes writes the same layout back, so in-range values survive a
 * round trip, with times cut to whole seconds and a null time encoded as zero seconds and read
 * back as null. ArrayFromBytes splits a buffer into equal-sized records and builds one frame from
 * each whole record.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	// ReSharper disable all
	internal class AfsReadExceptionLogV1QpAssertionRecordFrame :
		IAfsReadExceptionLogV1QpAssertionRecordFrame,
		IAfsReadExceptionLogV1QpAssertionRecordBaseFrame
	{
		/// <summary>
		/// The segment passed to the constructor, returned unchanged by GetBytes; it still points
		/// into the caller's array, so later writes to that array show in GetBytes but not in the
		/// parsed properties.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		public AfsReadExceptionLogV1QpAssertionRecordFrame(ArraySegment<byte> rawBytes)
		{
			// FromBytes throws on a bad header before any property is assigned, so a frame is
			// never half-built.
			var parsedVals = FromBytes(rawBytes);

			_rawBytes = rawBytes;
			Filename = parsedVals.Item1;
			QpExceptionLine = parsedVals.Item2;
			BootCountValid = parsedVals.Item3;
			BootCount = parsedVals.Item4;
			ExceptionCount = parsedVals.Item5;
			UpTime = parsedVals.Item6;
			OnTime = parsedVals.Item7;
			MinVoltage = parsedVals.Item8;
			Voltage = parsedVals.Item9;
			Queue = parsedVals.Item10;
			Signal = parsedVals.Item11;
			DateTime = parsedVals.Item12;

			// UpTime and OnTime are limited to 0xffffff and the voltages to 4095, the 24-bit and
			// 12-bit widths they occupy in the record; the other checks span the whole range of
			// their type.
			Filename.ThrowIfOutOfBounds(nameof(Filename),uint.MinValue, uint.MaxValue);
			QpExceptionLine.ThrowIfOutOfBounds(nameof(QpExceptionLine),(ushort)0, (ushort)65535);
			BootCount.ThrowIfOutOfBounds(nameof(BootCount),(byte)0, (byte)255);
			ExceptionCount.ThrowIfOutOfBounds(nameof(ExceptionCount),(byte)0, (byte)255);
			UpTime.ThrowIfOutOfBounds(nameof(UpTime),uint.MinValue, (uint)0xffffff);
			OnTime.ThrowIfOutOfBounds(nameof(OnTime),uint.MinValue, (uint)0xffffff);
			MinVoltage.ThrowIfOutOfBounds(nameof(MinVoltage),(ushort)0, (ushort)4095);
			Voltage.ThrowIfOutOfBounds(nameof(Voltage),(ushort)0, (ushort)4095);
			Queue.ThrowIfOutOfBounds(nameof(Queue),uint.MinValue, uint.MaxValue);
			Signal.ThrowIfOutOfBounds(nameof(Signal),(ushort)0, (ushort)65535);
		}

		/// <summary>
		/// Fixed for this record kind rather than read from the bytes.
		/// </summary>
		public EzairoCm3ExceptionCodes ExceptionCode { get; } = EzairoCm3ExceptionCodes.QpException;

		public uint Filename { get; }
		public EzairoCm3QpExceptionTypes QpExceptionType { get; }
		public ushort QpExceptionLine { get; }
		public bool BootCountValid { get; }
		public byte BootCount { get; }
		public byte ExceptionCount { get; }
		public uint UpTime { get; }
		public uint OnTime { get; }
		public ushort MinVoltage { get; }
		public ushort Voltage { get; }
		public uint Queue { get; }
		public ushort Signal { get; }
		public DateTimeOffset? DateTime { get; }

		public static IReadOnlyList<byte> ToBytes(uint filename, ushort qpExceptionLine, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, uint queue, ushort signal, DateTimeOffset? dateTime)
		{
			var ret = new List<byte>();

			// Layout: 0-1 group, 2-3 code, 4-7 filename, 8-9 zero type word, 10-11 line, 12 zero,
			// 13 flags, 14 boot count, 15 exception count, then a zero byte before each 3-byte
			// time field (17-19, 21-23), 25-27 packed voltages, 28-31 queue, 32-33 zero, 34-35
			// signal, 36-39 seconds.
			ret.AddRange(32.ToBigEndianBytes(2));
			ret.AddRange(4.ToBigEndianBytes(2));
			ret.AddRange(filename.ToBigEndianBytes(4));
			ret.AddRange(0.ToBigEndianBytes(2));
			ret.AddRange(qpExceptionLine.ToBigEndianBytes(2));
			ret.Add(0);
			// Only bit 0 of byte 13 is used; FromBytes reads nothing else from it.
			byte flagsByte = 0;
			if (bootCountValid)
				flagsByte |= 0x01;
			ret.Add(flagsByte);
			ret.AddRange(bootCount.ToBigEndianBytes(1));
			ret.AddRange(exceptionCount.ToBigEndianBytes(1));
			ret.Add(0);
			ret.AddRange(upTime.ToBigEndianBytes(3));
			ret.Add(0);
			ret.AddRange(onTime.ToBigEndianBytes(3));
			ret.Add(0);
			// Minimum voltage takes the top 12 bits and voltage the low 12 of a 24-bit value:
			// 0x123 and 0x456 give 0x123456, written as 12 34 56.
			uint minVoltageAndVoltage = 0;
			minVoltageAndVoltage |= (uint)minVoltage << 12;
			minVoltageAndVoltage |= (uint)voltage;
			ret.AddRange(minVoltageAndVoltage.ToBigEndianBytes(3));
			ret.AddRange(queue.ToBigEndianBytes(4));
			ret.AddRange(new byte[2]);
			ret.AddRange(signal.ToBigEndianBytes(2));
			// A missing time is written as zero seconds, which FromBytes turns back into null.
			if (dateTime == null)
				dateTime = DateTimeElementDefinition.UtcEpoch;
			// The cast drops fractional seconds, so the time comes back truncated.
			ret.AddRange(((uint)dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
			// Makes the result at least the 40 bytes that FromBytes needs to read every field.
			if (ret.Count < 40)
				ret.AddRange(new byte[40 - ret.Count]);
			return ret;
		}

		public static (uint, ushort, bool, byte, byte, uint, uint, ushort, ushort, uint, ushort, DateTimeOffset?) FromBytes(ArraySegment<byte> bytes)
		{
			// The header checks run whatever the segment length, so every input must contain at
			// least the first ten bytes.
			if(bytes.GetUInt16(0, true) != 32)
			{
				throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value", null);
			}

			if(bytes.GetUInt16(2, true) != 4)
			{
				throw new PiccoloProtocolCommandException("Unexpected exceptionCode value", null);
			}

			// Each field after the header falls back to zero or false when the segment ends before
			// it, so short records parse with their trailing fields empty.
			var filename = bytes.Count < 8 ? default : bytes.GetUInt32(4, true);
			if(bytes.GetUInt16(8, true) != 0)
			{
				throw new PiccoloProtocolCommandException("Unexpected qpExceptionType value", null);
			}

			var qpExceptionLine = bytes.Count < 12 ? default : bytes.GetUInt16(10, true);
			var bootCountValid = bytes.Count >= 14 ? ((bytes.Array[bytes.Offset+13] & 0x01) != 0) : default;
			var bootCount = bytes.Count < 15 ? default : bytes.Array[bytes.Offset+14];
			var exceptionCount = bytes.Count < 16 ? default : bytes.Array[bytes.Offset+15];
			var upTime = bytes.Count < 20 ? default : bytes.GetUInt24(17, true);
			var onTime = bytes.Count < 24 ? default : bytes.GetUInt24(21, true);
			// The packed 24-bit value at offset 25 is split again: 0x123456 gives minimum voltage
			// 0x123 and voltage 0x456.
			var minVoltage = (ushort)((bytes.Count < 27 ? default : bytes.GetUInt24(25, true)) >> 12);
			var voltage = (ushort)((bytes.Count < 28 ? default : bytes.GetUInt24(25, true)) & 0xfff);
			var queue = bytes.Count < 32 ? default : bytes.GetUInt32(28, true);
			var signal = bytes.Count < 36 ? default : bytes.GetUInt16(34, true);
			DateTimeOffset? dateTime = null;
			// The time is read only from a full 40-byte record; a stored zero equals the epoch and
			// is reported as null.
			if (bytes.Count >= 40)
			{
				dateTime = DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36, true));
				if (dateTime == DateTimeElementDefinition.UtcEpoch)
					dateTime = null;
			}

			return (filename, qpExceptionLine, bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, queue, signal, dateTime);
		}

		public static IAfsReadExceptionLogV1QpAssertionRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			// Whole records only: 100 bytes at 32 per frame gives an array of 3 built from offsets
			// 0, 32 and 64, and the 4 bytes left at 96 are skipped by the break below.
			var retList = new AfsReadExceptionLogV1QpAssertionRecordFrame[bytes.Count / numBytesPerFrame];
			int i = 0;
			for(var o = 0; o < bytes.Count; o += numBytesPerFrame)
			{
				if(bytes.Count - o < numBytesPerFrame)
				{
					break;
				}

				ArraySegment<byte> frameBytes;
				// Shorter records are copied into a zero-filled 40-byte buffer, so the fields they
				// lack read as zero and the time as null; GetBytes then returns the padded copy.
				if (numBytesPerFrame < 40)
				{
					var newArray = new byte[40];
					Array.Copy(bytes.Array, bytes.Offset + o, newArray, 0, numBytesPerFrame);
					frameBytes = new ArraySegment<byte>(newArray);
				}
				else
				{
					// Records of 40 bytes or more are viewed in place without copying, so the
					// frame shares the caller's array.
					frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + o, numBytesPerFrame);
				}

				retList[i++] = new AfsReadExceptionLogV1QpAssertionRecordFrame(frameBytes);
			}
			return retList;
		}

		public override bool Equals(object obj)
		{
			if(ReferenceEquals(this, obj))
				return true;

			// The as-cast accepts derived types as well; anything else, including null, compares
			// unequal.
			var other = obj as AfsReadExceptionLogV1QpAssertionRecordFrame;
			if(other == null)
				return false;

			return Equals(ExceptionCode, other.ExceptionCode)
				&& Equals(Filename, other.Filename)
				&& Equals(QpExceptionType, other.QpExceptionType)
				&& Equals(QpExceptionLine, other.QpExceptionLine)
				&& Equals(BootCountValid, other.BootCountValid)
				&& Equals(BootCount, other.BootCount)
				&& Equals(ExceptionCount, other.ExceptionCount)
				&& Equals(UpTime, other.UpTime)
				&& Equals(OnTime, other.OnTime)
				&& Equals(MinVoltage, other.MinVoltage)
				&& Equals(Voltage, other.Voltage)
				&& Equals(Queue, other.Queue)
				&& Equals(Signal, other.Signal)
				&& Equals(DateTime, other.DateTime);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hashes the same properties that Equals compares, so equal frames get equal hash
				// codes.
				return 0
					^ ExceptionCode.GetHashCode() * 397
					^ Filename.GetHashCode() * 397
					^ QpExceptionType.GetHashCode() * 397
					^ QpExceptionLine.GetHashCode() * 397
					^ BootCountValid.GetHashCode() * 397
					^ BootCount.GetHashCode() * 397
					^ ExceptionCount.GetHashCode() * 397
					^ UpTime.GetHashCode() * 397
					^ OnTime.GetHashCode() * 397
					^ MinVoltage.GetHashCode() * 397
					^ Voltage.GetHashCode() * 397
					^ Queue.GetHashCode() * 397
					^ Signal.GetHashCode() * 397
					^ DateTime.GetHashCode() * 397;
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder($"{nameof(AfsReadExceptionLogV1QpAssertionRecordFrame)}(");
			sb.Append($"{nameof(ExceptionGroup)}: {ExceptionGroup}");
			sb.Append($", {nameof(ExceptionCode)}: {ExceptionCode}");
			sb.Append($", {nameof(Filename)}: {Filename}");
			sb.Append($", {nameof(QpExceptionType)}: {QpExceptionType}");
			sb.Append($", {nameof(QpExceptionLine)}: {QpExceptionLine}");
			sb.Append($", {nameof(BootCountValid)}: {BootCountValid}");
			sb.Append($", {nameof(BootCount)}: {BootCount}");
			sb.Append($", {nameof(ExceptionCount)}: {ExceptionCount}");
			sb.Append($", {nameof(UpTime)}: {UpTime}");
			sb.Append($", {nameof(OnTime)}: {OnTime}");
			sb.Append($", {nameof(MinVoltage)}: {MinVoltage}");
			sb.Append($", {nameof(Voltage)}: {Voltage}");
			sb.Append($", {nameof(Queue)}: {Queue}");
			sb.Append($", {nameof(Signal)}: {Signal}");
			// The time is left out entirely when absent instead of being printed as empty.
			if(DateTime != null)
				sb.Append($", {nameof(DateTime)}: {DateTime}");
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// The record as given to the constructor, or the padded 40-byte copy when ArrayFromBytes
		/// had to pad it.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Each As method returns this frame only for the record kind it implements and null for
		/// every other kind, so callers test the result for null to tell which kind they hold.
		/// </summary>
		public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() => this;
		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() => default;
		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() => default;
		public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() => default;
		public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() => default;
		public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() => default;
		public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() => default;
		public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() => default;
		public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() => default;
		public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() => default;
		public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() => default;
		public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() => default;

		public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() => this;
		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() => default;
		public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() => default;
		public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() => default;

		/// <summary>
		/// Static, so it is shared by all frames; ToString prints it, but Equals and GetHashCode do
		/// not use it.
		/// </summary>
		public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCm3;
	}
}
