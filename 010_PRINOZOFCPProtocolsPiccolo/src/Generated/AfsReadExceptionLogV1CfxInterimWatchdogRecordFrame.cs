/*
 * Decodes and builds one 40-byte exception-log record whose group word and code word must both be
 * 16, exposing a status flag, two byte counters, two 24-bit times, two packed 12-bit voltages and
 * an optional timestamp. The constructor runs FromBytes on the segment, keeps that segment for
 * GetBytes, then range-checks the decoded values. ArrayFromBytes cuts a buffer into fixed-size
 * records and builds one instance per whole record. ToBytes writes the same offsets FromBytes
 * reads, so a built record parses back to its inputs apart from dropped fractional seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// As frame distinct class.
	/// </summary>
	internal class AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame
		: IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame
	{
		/// <summary>
		/// Kept as given rather than copied, so when ArrayFromBytes passes a view of a larger
		/// buffer, GetBytes shows that buffer's current bytes.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		public static ExceptionGroups ExceptionGroup { get; } = ExceptionGroups.EzairoCfx;

		/// <summary>
		/// Fixed for this record kind; FromBytes throws on any code word other than 16, so every
		/// instance carries this value.
		/// </summary>
		public EzairoCfxExceptionCodes ExceptionCode { get; } = EzairoCfxExceptionCodes.InterimWatchdog;

		public AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame(ArraySegment<byte> rawBytes)
		{
			// Parsing runs before any assignment, so a record with a wrong group or code word
			// throws before _rawBytes or any property is set.
			var d = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			BootCountValid = d.bootCountValid;
			BootCount = d.bootCount;
			ExceptionCount = d.exceptionCount;
			UpTime = d.upTime;
			OnTime = d.onTime;
			MinVoltage = d.minVoltage;
			Voltage = d.voltage;
			DateTime = d.dateTime;
			// The bounds equal the wire widths: one byte (0..255), three bytes (0..16777215, that
			// is 2^24 - 1) and twelve bits (0..4095).
			BootCount.ThrowIfOutOfBounds(nameof(BootCount), (byte)0x00, (byte)0xFF);
			ExceptionCount.ThrowIfOutOfBounds(nameof(ExceptionCount), (byte)0x00, (byte)0xFF);
			UpTime.ThrowIfOutOfBounds(nameof(UpTime), 0u, 16777215u);
			OnTime.ThrowIfOutOfBounds(nameof(OnTime), 0u, 16777215u);
			MinVoltage.ThrowIfOutOfBounds(nameof(MinVoltage), (ushort)0, (ushort)4095);
			Voltage.ThrowIfOutOfBounds(nameof(Voltage), (ushort)0, (ushort)4095);
		}

		/// <summary>
		/// Bit 0 of byte 13; also false when the record is shorter than 14 bytes.
		/// </summary>
		public bool BootCountValid { get; }

		public byte BootCount { get; }

		public byte ExceptionCount { get; }

		public uint UpTime { get; }

		public uint OnTime { get; }

		public ushort MinVoltage { get; }

		public ushort Voltage { get; }

		/// <summary>
		/// Null when the record is shorter than 40 bytes or its seconds field is zero.
		/// </summary>
		public DateTimeOffset? DateTime { get; }

		/// <summary>
		/// Layout written: group and code words at 0..3, nine zero bytes, status at 13, counters at
		/// 14 and 15, each 24-bit time after a zero byte, the packed voltages at 25..27, eight zero
		/// bytes, and the 32-bit seconds at 36..39.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime)
		{
			var frameBytes = new List<byte>();
			frameBytes.AddRange(16.ToBigEndianBytes(2));
			frameBytes.AddRange(16.ToBigEndianBytes(2));
			frameBytes.AddRange(new byte[9]);
			byte cfxStatus = 0;
			if (bootCountValid) { cfxStatus |= 0b_0000_0001; }
			frameBytes.Add(cfxStatus);
			frameBytes.AddRange(bootCount.ToBigEndianBytes(1));
			frameBytes.AddRange(exceptionCount.ToBigEndianBytes(1));
			frameBytes.Add(0);
			frameBytes.AddRange(upTime.ToBigEndianBytes(3));
			frameBytes.Add(0);
			frameBytes.AddRange(onTime.ToBigEndianBytes(3));
			frameBytes.Add(0);
			uint voltages = 0;
			// Min voltage goes in the upper 12 bits and voltage in the lower: min 0x123 and
			// voltage 0x456 give 0x123456, written as bytes 12 34 56.
			voltages |= ((uint)minVoltage) << 12;
			voltages |= voltage;
			frameBytes.AddRange(voltages.ToBigEndianBytes(3));
			frameBytes.AddRange(new byte[8]);
			// A null time is written as zero seconds, which FromBytes turns back into null.
			dateTime = dateTime ?? DateTimeElementDefinition.UtcEpoch;
			// The uint cast truncates toward zero, so a time 90.7 seconds after the epoch is
			// stored as 90.
			frameBytes.AddRange(((uint)dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
			if (frameBytes.Count < 40)
				frameBytes.AddRange(new byte[40 - frameBytes.Count]);
			return frameBytes;
		}

		public static (bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime) FromBytes(ArraySegment<byte> bytes)
		{
			// The two leading words select the record kind; a mismatch throws instead of decoding
			// another kind's layout.
			if (bytes.GetUInt16(0) != 16)
				throw new PiccoloProtocolCommandException("Unexpected exceptionGroup value");
			if (bytes.GetUInt16(2) != 16)
				throw new PiccoloProtocolCommandException("Unexpected exceptionCode value");
			// Each field after the two words has its own length guard and falls back to zero or
			// false on a shorter segment, so truncated records still decode.
			var bootCountValid = bytes.Count >= 14 && (bytes.Array[bytes.Offset+13] & 0b_0000_0001) != 0;
			var bootCount = bytes.Count < 15 ? (byte)0 : bytes.Array[bytes.Offset+14];
			var exceptionCount = bytes.Count < 16 ? (byte)0 : bytes.Array[bytes.Offset+15];
			var upTime = bytes.Count < 20 ? 0 : bytes.GetUInt24(17);
			var onTime = bytes.Count < 24 ? 0 : bytes.GetUInt24(21);
			// Both voltages come from the 24-bit value at 25..27: the upper 12 bits here, the
			// lower 12 bits on the next line.
			var minVoltage = (ushort)((bytes.Count < 27 ? 0 : bytes.GetUInt24(25)) >> 12);
			var voltage = (ushort)((bytes.Count < 28 ? 0 : bytes.GetUInt24(25)) & 0xFFF);
			DateTimeOffset? dateTime;
			if (bytes.Count < 40) { 	dateTime = null; }
			else {
				var builtDateTime = DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(36));
				dateTime = builtDateTime == DateTimeElementDefinition.UtcEpoch ? (DateTimeOffset?)null : builtDateTime;
			}
			return (bootCountValid, bootCount, exceptionCount, upTime, onTime, minVoltage, voltage, dateTime);
		}
		
		public static IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			// Integer division sizes the result, so 100 bytes at 40 per record give 2 records and
			// the last 20 bytes are ignored; a size of zero throws DivideByZeroException here.
			var frames = new AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame[bytes.Count / numBytesPerFrame];
			var n = 0;
			for (var i = 0; i < bytes.Count; i+= numBytesPerFrame) {
				if (bytes.Count - i < numBytesPerFrame) break;
				ArraySegment<byte> frameBytes;
				// Records under 40 bytes are copied into a zeroed 40-byte array so every offset
				// FromBytes reads exists; the missing tail decodes as zeros and a null time, and
				// GetBytes then returns 40 bytes.
				if (numBytesPerFrame < 40) {
					var padded_bytes = new byte[40];
					Array.Copy(bytes.Array, bytes.Offset+i, padded_bytes, 0, numBytesPerFrame);
					frameBytes = new ArraySegment<byte>(padded_bytes);
				} else frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset+i, numBytesPerFrame);
				frames[n++] = new AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame(frameBytes);
			}
			return frames;
		}


		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			// Only decoded values are compared, not _rawBytes, so records differing only in unused
			// bytes are equal; the static ExceptionGroup is not compared.
			if (!(obj is AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame other)) return false;
			return Equals(ExceptionCode, other.ExceptionCode) && 
		Equals(BootCountValid, other.BootCountValid) && 
		Equals(BootCount, other.BootCount) && 
		Equals(ExceptionCount, other.ExceptionCount) && 
		Equals(UpTime, other.UpTime) && 
		Equals(OnTime, other.OnTime) && 
		Equals(MinVoltage, other.MinVoltage) && 
		Equals(Voltage, other.Voltage) && 
		Equals(DateTime, other.DateTime);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hash = 0;
				// Uses the same fields as Equals, each hash times 397 XORed in, so records equal
				// under Equals hash alike.
				hash = hash ^ (ExceptionCode.GetHashCode() * 397); hash = hash ^ (BootCountValid.GetHashCode() * 397); hash = hash ^ (BootCount.GetHashCode() * 397); hash = hash ^ (ExceptionCount.GetHashCode() * 397); hash = hash ^ (UpTime.GetHashCode() * 397); hash = hash ^ (OnTime.GetHashCode() * 397); hash = hash ^ (MinVoltage.GetHashCode() * 397); hash = hash ^ (Voltage.GetHashCode() * 397); hash = hash ^ (DateTime.GetHashCode() * 397);
				return hash;
			}
		}

		public override string ToString()
		{
			var result = new StringBuilder(nameof(AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame));
			result.Append("(");
       result.Append($"ExceptionGroup: {ExceptionGroup}");
       result.Append($", ExceptionCode: {ExceptionCode}");
       result.Append($", BootCountValid: {BootCountValid}");
       result.Append($", BootCount: {BootCount}");
       result.Append($", ExceptionCount: {ExceptionCount}");
       result.Append($", UpTime: {UpTime}");
       result.Append($", OnTime: {OnTime}");
       result.Append($", MinVoltage: {MinVoltage}");
       result.Append($", Voltage: {Voltage}");
			// DateTime is left out of the text when null.
			if (this.DateTime != null) result.Append($", DateTime: {this.DateTime}");
			result.Append(")");
			return result.ToString();
		}

		public IReadOnlyList<byte> GetBytes()
		{
			return this._rawBytes;
		}

		/// <summary>
		/// These methods let a caller pick the record kind without type tests: this for the interim
		/// watchdog interfaces, null for every other kind.
		/// </summary>
		public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() => this;

		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() => null;

		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() => null;

		public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() => null;

		public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() => null;

		public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() => null;

		public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() => null;

		public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() => null;

		public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() => null;

		public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() => null;

		public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() => null;

		public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() => null;

		public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() => this;

		public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() => null;

		public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() => null;

		public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() => null;
	}
}
