/*
 * Encodes and decodes a fixed 40-byte exception log record whose first two bytes must hold the
 * group value 16. ToBytes packs eleven field values into that layout, FromBytes unpacks a byte
 * segment into a tuple, and the constructor spreads that tuple over read-only properties,
 * range-checks them and keeps the original segment for GetBytes. ArrayFromBytes cuts a buffer into
 * fixed-size slices and builds one frame per full slice. Equality, hashing and ToString work on
 * the decoded values, and the As methods let callers pick this record kind out of a shared
 * interface without a cast.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using EzairoCfxExceptionCodes = PRINOZO.FCP.Protocols.Piccolo.Generated.EzairoCfxExceptionCodes;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using AfsReadExceptionLogV1CfxExceptionRecordTuple = ValueTuple<EzairoCfxExceptionCodes, uint, uint, bool, byte, byte, uint, ValueTuple<uint, ushort, ushort, DateTimeOffset?>>;

	/// <summary>
	/// Holds data for the AfsReadExceptionLogV1CfxExceptionRecord frame.
	/// </summary>
	internal class AfsReadExceptionLogV1CfxExceptionRecordFrame : IAfsReadExceptionLogV1CfxExceptionRecordFrame
	{
		/// <summary>
		/// The segment passed to the constructor, stored without copying, so it still references
		/// the caller's array and GetBytes reflects later changes to that array.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Decoding runs first, so a segment whose group value is not 16 throws
		/// PiccoloProtocolCommandException before any property is set.
		/// </summary>
		public AfsReadExceptionLogV1CfxExceptionRecordFrame(ArraySegment<byte> rawBytes)
		{
			var t = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			ExceptionCode = t.Item1;
			Pc = t.Item2;
			Lr = t.Item3;
			BootCountValid = t.Item4;
			BootCount = t.Item5;
			ExceptionCount = t.Item6;
			UpTime = t.Item7;
			OnTime = t.Rest.Item1;
			MinVoltage = t.Rest.Item2;
			Voltage = t.Rest.Item3;
			DateTime = t.Rest.Item4;
			// Bounds follow the wire widths: 24 bits for Pc, Lr, UpTime and OnTime, and 12 bits
			// for each voltage.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Pc, "Pc", 0u, 16777215u);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Lr, "Lr", 0u, 16777215u);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", (byte) 0, (byte) 255);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(ExceptionCount, "ExceptionCount", (byte) 0, (byte) 255);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(UpTime, "UpTime", 0u, 16777215u);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(OnTime, "OnTime", 0u, 16777215u);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(MinVoltage, "MinVoltage", (ushort) 0, (ushort) 4095);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Voltage, "Voltage", (ushort) 0, (ushort) 4095);
		}

		/// <summary>
		/// Gets the value of the ExceptionCode field.
		/// </summary>
		public EzairoCfxExceptionCodes ExceptionCode { get; }

		/// <summary>
		/// Gets the value of the Pc field.
		/// </summary>
		public uint Pc { get; }

		/// <summary>
		/// Gets the value of the Lr field.
		/// </summary>
		public uint Lr { get; }

		/// <summary>
		/// Gets the value of the BootCountValid field.
		/// </summary>
		public bool BootCountValid { get; }

		/// <summary>
		/// Gets the value of the BootCount field.
		/// </summary>
		public byte BootCount { get; }

		/// <summary>
		/// Gets the value of the ExceptionCount field.
		/// </summary>
		public byte ExceptionCount { get; }

		/// <summary>
		/// Gets the value of the UpTime field.
		/// </summary>
		public uint UpTime { get; }

		/// <summary>
		/// Gets the value of the OnTime field.
		/// </summary>
		public uint OnTime { get; }

		/// <summary>
		/// Gets the value of the MinVoltage field.
		/// </summary>
		public ushort MinVoltage { get; }

		/// <summary>
		/// Gets the value of the Voltage field.
		/// </summary>
		public ushort Voltage { get; }

		/// <summary>
		/// Gets the value of the DateTime field.
		/// </summary>
		public DateTimeOffset? DateTime { get; }

		/// <summary>
		/// Writes big-endian fields in the order FromBytes reads them, with a zero byte before each
		/// 24-bit value and before the flag byte: group 0-1, code 2-3, pc 5-7, lr 9-11, flags 13,
		/// bootCount 14, exceptionCount 15, upTime 17-19, onTime 21-23, voltages 25-27, unused
		/// 28-35, seconds 36-39, 40 bytes in all. No range checks are made here.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(
			EzairoCfxExceptionCodes exceptionCode,
			uint pc,
			uint lr,
			bool bootCountValid,
			byte bootCount,
			byte exceptionCount,
			uint upTime,
			uint onTime,
			ushort minVoltage,
			ushort voltage,
			DateTimeOffset? dateTime)
		{
			var bytes = new List<byte>();

			bytes.AddRange(16.ToBigEndianBytes(2));
			bytes.AddRange(((int) exceptionCode).ToBigEndianBytes(2));
			bytes.Add(0);
			bytes.AddRange(pc.ToBigEndianBytes(3));
			bytes.Add(0);
			bytes.AddRange(lr.ToBigEndianBytes(3));
			bytes.Add(0);
			// Only bit 0 of the flag byte is set, and FromBytes tests that same bit at offset 13.
			var bootCountValidByte = 0;
			if (bootCountValid)
				bootCountValidByte |= 1 << 0; // valid
			bytes.Add((byte) bootCountValidByte);
			bytes.AddRange(bootCount.ToBigEndianBytes(1));
			bytes.AddRange(exceptionCount.ToBigEndianBytes(1));
			bytes.Add(0);
			bytes.AddRange(upTime.ToBigEndianBytes(3));
			bytes.Add(0);
			bytes.AddRange(onTime.ToBigEndianBytes(3));
			bytes.Add(0);
			// Packs minVoltage into bits 12-23 and voltage into bits 0-11; for minVoltage 3300
			// (0xCE4) and voltage 3600 (0xE10) the value is 0xCE4E10, sent as CE 4E 10.
			uint minVoltageAndVoltage = 0;
			minVoltageAndVoltage |= (uint) (minVoltage << 12); // minVoltage
			minVoltageAndVoltage |= (uint) (voltage << 0); // voltage
			bytes.AddRange(minVoltageAndVoltage.ToBigEndianBytes(3));
			bytes.AddRange(new byte[8]); // Not used
			// A null time is sent as zero seconds since UtcEpoch, which FromBytes turns back into
			// null.
			if (dateTime == null)
				dateTime = DateTimeElementDefinition.UtcEpoch;
			// The uint cast drops fractional seconds, so a time of UtcEpoch plus 90.7 s is sent as
			// 90.
			bytes.AddRange(
				((uint) dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(
					4));
			if (bytes.Count < 40)
				bytes.AddRange(new byte[40 - bytes.Count]);
			return bytes;
		}

		/// <summary>
		/// Returns the eleven values as a tuple whose last four sit in Rest. Only the group value
		/// is required; each later field falls back to its default when the segment cannot hold all
		/// its bytes, so a 12-byte segment yields code, pc and lr, with the rest zero, false or
		/// null.
		/// </summary>
		public static AfsReadExceptionLogV1CfxExceptionRecordTuple FromBytes(ArraySegment<byte> bytes)
		{
			// The first two bytes must hold 16; any other group value is rejected.
			if (bytes.GetUInt16(0, true) != 16)
				throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
			var exceptionCode = (bytes.Count >= 4)
				? (EzairoCfxExceptionCodes) bytes.GetUInt16(2, true)
				: default(EzairoCfxExceptionCodes); // exceptionCode
			var pc = bytes.Count < 8 ? default(uint) : bytes.GetUInt24(5, true); // pc
			var lr = bytes.Count < 12 ? default(uint) : bytes.GetUInt24(9, true); // lr
			// Only bit 0 of byte 13 is read; the other bits of that byte are ignored.
			var bootCountValid = bytes.Count >= 14 && (bytes.Array[bytes.Offset + 13] & 1 << 0) != 0; // valid
			var bootCount = bytes.Count < 15 ? default(byte) : bytes.Array[bytes.Offset + 14]; // bootCount
			var exceptionCount = bytes.Count < 16 ? default(byte) : bytes.Array[bytes.Offset + 15]; // exceptionCount
			var upTime = bytes.Count < 20 ? default(uint) : bytes.GetUInt24(17, true); // upTime
			var onTime = bytes.Count < 24 ? default(uint) : bytes.GetUInt24(21, true); // onTime
			// Splits the packed value the same way ToBytes built it: the upper part shifted down
			// by 12 is minVoltage, and the low 12 bits are voltage.
			var minVoltageAndVoltage = bytes.Count < 28 ? default(uint) : bytes.GetUInt24(25, true);
			var minVoltage = (ushort) (minVoltageAndVoltage >> 12); // minVoltage
			var voltage = (ushort) (minVoltageAndVoltage & 4095u); // voltage
			// The timestamp needs the full 40 bytes; a shorter segment gives null.
			DateTimeOffset? dateTime =
				bytes.Count < 40
					? default(DateTimeOffset?)
					: DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36, true));
			// Zero seconds is how ToBytes encodes a missing time, so it maps back to null; a real
			// time equal to UtcEpoch therefore also reads as null.
			if (dateTime == DateTimeElementDefinition.UtcEpoch)
				dateTime = null;
			return (
				exceptionCode,
				pc,
				lr,
				bootCountValid,
				bootCount,
				exceptionCount,
				upTime,
				onTime,
				minVoltage,
				voltage,
				dateTime);
		}

		/// <summary>
		/// Builds one frame per full slice of numBytesPerFrame bytes; 100 bytes at 40 per frame
		/// give 2 frames, and the last 20 bytes are dropped. A numBytesPerFrame of zero throws
		/// DivideByZeroException while sizing the result.
		/// </summary>
		public static IAfsReadExceptionLogV1CfxExceptionRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes,
			ushort numBytesPerFrame)
		{
			var result = new AfsReadExceptionLogV1CfxExceptionRecordFrame[bytes.Count / numBytesPerFrame];
			var processedCount = 0;
			int index;
			for (index = 0; index < bytes.Count; index += numBytesPerFrame)
			{
				// Stops at a trailing partial slice, which the result array has no slot for.
				if (bytes.Count - index < numBytesPerFrame)
					break;
				ArraySegment<byte> seg;
				// Slices shorter than 40 bytes are copied into a zero-filled 40-byte buffer, so
				// missing fields decode as zero, the timestamp as null, and a slice under two
				// bytes fails the group check. Longer slices are not copied, keep their full
				// length, and have only their first 40 bytes decoded.
				if (numBytesPerFrame < 40)
				{
					var data = new byte[40];
					Array.Copy(bytes.Array, bytes.Offset + index, data, 0, numBytesPerFrame);
					seg = new ArraySegment<byte>(data);
				}
				else
				{
					seg = new ArraySegment<byte>(bytes.Array, bytes.Offset + index, numBytesPerFrame);
				}

				result[processedCount++] = new AfsReadExceptionLogV1CfxExceptionRecordFrame(seg);
			}

			return result;
		}

		/// <summary>
		/// Compares the eleven decoded properties, not the raw bytes, so frames that differ only in
		/// padding or unused bytes are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			return obj is AfsReadExceptionLogV1CfxExceptionRecordFrame other && Equals(ExceptionCode, other.ExceptionCode) && Equals(Pc, other.Pc) && Equals(Lr, other.Lr) && Equals(BootCountValid, other.BootCountValid) && Equals(BootCount, other.BootCount) && Equals(ExceptionCount, other.ExceptionCount) && Equals(UpTime, other.UpTime) && Equals(OnTime, other.OnTime) && Equals(MinVoltage, other.MinVoltage) && Equals(Voltage, other.Voltage) && Equals(DateTime, other.DateTime);
		}

		/// <summary>
		/// Each property hash gets the same multiplier before the XOR. The properties are the same
		/// ones Equals compares, so equal frames hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = 0;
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
		/// Lists the static ExceptionGroup first and leaves DateTime out when it is null.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder("AfsReadExceptionLogV1CfxExceptionRecordFrame(");
			sb.Append($"ExceptionGroup: {ExceptionGroup}");
			sb.Append($", ExceptionCode: {ExceptionCode}");
			sb.Append($", Pc: {Pc}");
			sb.Append($", Lr: {Lr}");
			sb.Append($", BootCountValid: {BootCountValid}");
			sb.Append($", BootCount: {BootCount}");
			sb.Append($", ExceptionCount: {ExceptionCount}");
			sb.Append($", UpTime: {UpTime}");
			sb.Append($", OnTime: {OnTime}");
			sb.Append($", MinVoltage: {MinVoltage}");
			sb.Append($", Voltage: {Voltage}");
			if (DateTime != null)
				sb.Append($", DateTime: {DateTime}");
			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// Returns the segment given to the constructor. For short slices from ArrayFromBytes, this
		/// is the padded 40-byte copy.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}

		/// <summary>
		/// Returns this for its own record kind and for its base frame interface, so a caller
		/// holding the shared interface can select this kind without a cast.
		/// </summary>
		public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame()
		{
			return this;
		}

		/// <summary>
		/// This and the other As methods for different record kinds return null, which tells the
		/// caller the frame is not of that kind.
		/// </summary>
		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame()
		{
			return null;
		}

		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame()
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

		public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame()
		{
			return null;
		}

		public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame()
		{
			return this;
		}

		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame
			AsBootloaderDoubleExceptionRecordBaseFrame()
		{
			return null;
		}

		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame()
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

		public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame()
		{
			return null;
		}

		/// <summary>
		/// The group is fixed for the type rather than read from each frame; FromBytes only accepts
		/// the wire value 16.
		/// </summary>
		public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;
	}
}
