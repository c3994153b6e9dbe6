/*
 * Decodes, validates and encodes the V2a startup battery-log record: the 8-byte startup layout
 * followed by a state-of-charge byte and padding to 10 bytes. The constructor copies the tuple
 * from FromBytes into properties and bounds-checks them, and ToBytes writes the same order back.
 * ArrayFromBytes slices a buffer into records, zero-padding those under 10 bytes. Its record-type
 * bits equal those of the plain startup record, so they do not tell the two layouts apart. Only
 * the startup-V2a and startup-base accessors return the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class AfsReadBatteryUsageLogV1StartupV2aFrame : IAfsReadBatteryUsageLogV1StartupV2aFrame
	{
		private readonly ArraySegment<byte> _rawBytes;

		public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Startup;

		public ushort Voltage { get; }

		public byte Level { get; }

		public byte BootCount { get; }

		public byte StateOfCharge { get; }


		public AfsReadBatteryUsageLogV1StartupV2aFrame(ArraySegment<byte> rawBytes)
		{
			var parsed = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			this.Voltage = parsed.Voltage;
			this.Level = parsed.Level;
			this.BootCount = parsed.BootCount;
			this.StateOfCharge = parsed.StateOfCharge;
			Voltage.ThrowIfOutOfBounds(nameof(Voltage), (ushort) 0, ushort.MaxValue);
			Level.ThrowIfOutOfBounds(nameof(Level), byte.MinValue, (byte) 100);
			BootCount.ThrowIfOutOfBounds(nameof(BootCount), byte.MinValue, (byte) 15);
			// StateOfCharge is masked to 7 bits (0 to 127) in FromBytes, so this limit of 100 is
			// its effective bound.
			StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), byte.MinValue, (byte) 100);
		}

		/// <summary>
		/// Always succeeds, even when the state-of-charge byte is padding. With numBytesPerFrame 8,
		/// ArrayFromBytes pads byte 8 with zero, so the value is 0 and the method still returns
		/// true.
		/// </summary>
		public bool TryGetStateOfCharge(out byte value)
		{
			value = this.StateOfCharge;
			return true;
		}

		/// <summary>
		/// This layout has no timestamp, so both TryGetDateTime overloads fail with a default
		/// value.
		/// </summary>
		public bool TryGetDateTime(out uint value)
		{
			value = 0;
			return false;
		}

		public bool TryGetDateTime(out DateTimeOffset value)
		{
			value = default;
			return false;
		}

		/// <summary>
		/// Writes voltage, level, three zero bytes, boot count and the record-type byte exactly as
		/// the plain startup encoder does. It then writes the state of charge at offset 8 and pads
		/// to 10 bytes, leaving byte 9 zero. Arguments are not masked, while FromBytes keeps 7 bits
		/// of level and state of charge and 4 bits of boot count.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte bootCount, byte stateOfCharge)
		{
			byte[] bytes;
			var byteList = new List<byte>();
			{
				bytes = voltage.ToBigEndianBytes(2);
				byteList.AddRange(bytes);
			}
			{
				byteList.Add(level);
			}
			{
				byte[] value = { 0, 0, 0 };
				byteList.AddRange(value);
			}
			{
				byteList.Add(bootCount);
			}
			{
				// Record type 1 again: (64 & 192) >> 6 = 1, the same value as the plain startup
				// record.
				bytes = 64.ToBigEndianBytes(1);
				byteList.AddRange(bytes);
			}
			{
				byteList.Add(stateOfCharge);
			}
			var length = byteList.Count;
			if (length < 10) byteList.AddRange(new byte[10 - length]);
			return byteList;
		}

		/// <summary>
		/// The record-type check runs before stateOfCharge is read, so a wrong type throws without
		/// touching offset 8. A segment of exactly 8 bytes decodes with stateOfCharge 0.
		/// </summary>
		public static (ushort Voltage, byte Level, byte BootCount, byte StateOfCharge) FromBytes( ArraySegment<byte> bytes)
		{
			ushort voltage;
			byte level;
			byte bootCount;
			byte stateOfCharge;
			voltage = bytes.Count < 2 ? (ushort) 0 : bytes.GetUInt16(0, true);
			level = bytes.Count < 3 ? byte.MinValue : (byte) (bytes.Array[bytes.Offset + 2] & 127);
			bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 15);
			var flagRecordType = (byte) (bytes.Array[bytes.Offset + 7] & 192);
			if (flagRecordType >> 6 != 1) throw new PiccoloProtocolCommandException("Unexpected recordType value", null);
			stateOfCharge = bytes.Count < 9 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 8] & 127);
			return (voltage, level, bootCount, stateOfCharge);
		}

		/// <summary>
		/// Integer division sizes the result and partial tail records are dropped, so 30 bytes at
		/// 10 per record give three instances. A zero numBytesPerFrame throws on the division.
		/// </summary>
		public static IAfsReadBatteryUsageLogV1StartupV2aFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			var result = new AfsReadBatteryUsageLogV1StartupV2aFrame[bytes.Count / numBytesPerFrame];
			var index = 0;
			for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
			{
				if (bytes.Count - i < numBytesPerFrame) break;
				ArraySegment<byte> frameBytes;
				// Records under 10 bytes, such as the 8-byte plain startup size, are copied into a
				// zeroed 10-byte buffer, so their state of charge decodes as 0. Longer records are
				// wrapped in place without copying.
				if (numBytesPerFrame < 10)
				{
					var newFrameBytes = new byte[10];
					Array.Copy(bytes.Array, bytes.Offset + i, newFrameBytes, 0, numBytesPerFrame);
					frameBytes = new ArraySegment<byte>(newFrameBytes);
				}
				else
				{
					frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
				}

				result[index++] = new AfsReadBatteryUsageLogV1StartupV2aFrame(frameBytes);
			}

			return result;
		}

		/// <summary>
		/// Includes StateOfCharge alongside the startup fields. A plain startup frame with the same
		/// values is never equal, because the type test fails first.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (!(obj is AfsReadBatteryUsageLogV1StartupV2aFrame other)) return false;
			return  
				object.Equals(this.Voltage, other.Voltage) &&
				object.Equals(this.Level, other.Level) &&
				object.Equals(this.BootCount, other.BootCount) &&
				object.Equals(this.RecordType, other.RecordType) &&
				object.Equals(this.StateOfCharge, other.StateOfCharge);
		}
	
		/// <summary>
		/// Uses the same fields as Equals, each scaled by 397 before the XOR, so equal frames
		/// always share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return	 
				0 ^
				this.Voltage.GetHashCode() * 397 ^
				this.Level.GetHashCode() * 397 ^
				this.BootCount.GetHashCode() * 397 ^
				this.RecordType.GetHashCode() * 397 ^
				this.StateOfCharge.GetHashCode() * 397;		
		}
	
		public override string ToString()
		{
			var sb = new StringBuilder("AfsReadBatteryUsageLogV1StartupV2aFrame(");
			sb.Append($"Voltage: {this.Voltage}");
			sb.Append($", Level: {this.Level}");
			sb.Append($", BootCount: {this.BootCount}");
			sb.Append($", RecordType: {this.RecordType}");
			sb.Append($", StateOfCharge: {this.StateOfCharge}");
			sb.Append(")");
			return sb.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => this._rawBytes;

		/// <summary>
		/// Only this accessor and AsStartupBaseFrame return the instance, and all others return
		/// null.
		/// </summary>
		public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => this;
		public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => null;
		public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => null;
		public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => null;

		public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => this;
		public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => null;
	}
}
