/*
 * Decodes, validates and encodes the 8-byte startup battery-log record holding voltage, level and
 * boot count. FromBytes reads fixed offsets, checks the record-type bits in byte 7 and returns a
 * tuple. The constructor copies that tuple into properties before bounds-checking them, and
 * ToBytes writes the same layout back. ArrayFromBytes cuts a buffer into such records,
 * zero-padding any that are shorter than 8 bytes. The TryGet methods report that this layout has
 * no state of charge or date/time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class AfsReadBatteryUsageLogV1StartupFrame : IAfsReadBatteryUsageLogV1StartupFrame
	{
		private readonly ArraySegment<byte> _rawBytes;

		public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Startup;

		public ushort Voltage { get; }

		public byte Level { get; }

		public byte BootCount { get; }


		public AfsReadBatteryUsageLogV1StartupFrame(ArraySegment<byte> rawBytes)
		{
			var parsed = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			this.Voltage = parsed.Voltage;
			this.Level = parsed.Level;
			this.BootCount = parsed.BootCount;
			Voltage.ThrowIfOutOfBounds(nameof(Voltage), (ushort) 0, ushort.MaxValue);
			// Level is masked to 7 bits (0 to 127) by FromBytes, so the limit of 100 here is its
			// effective bound.
			Level.ThrowIfOutOfBounds(nameof(Level), byte.MinValue, (byte) 100);
			BootCount.ThrowIfOutOfBounds(nameof(BootCount), byte.MinValue, (byte) 15);
		}

		/// <summary>
		/// Returns false with a zero value because this layout has no state-of-charge byte, unlike
		/// the V2a startup record.
		/// </summary>
		public bool TryGetStateOfCharge(out byte value)
		{
			value = 0;
			return false;
		}

		/// <summary>
		/// Both TryGetDateTime overloads fail with a default value, since the record carries no
		/// timestamp.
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
		/// Writes the big-endian voltage at 0–1, level at 2, three zero bytes at 3–5, boot count at
		/// 6 and the record-type byte 64 at 7, then zero padding up to 8 bytes. Level and bootCount
		/// are written unmasked, but FromBytes keeps only 7 and 4 bits of them, so a bootCount of
		/// 17 reads back as 1.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte bootCount)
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
				// 64 sets only bit 6, so (64 & 192) >> 6 = 1, the value FromBytes demands for a
				// startup record.
				bytes = 64.ToBigEndianBytes(1);
				byteList.AddRange(bytes);
			}
			var length = byteList.Count;
			if (length < 8) byteList.AddRange(new byte[8 - length]);
			return byteList;
		}

		/// <summary>
		/// Bytes 3 to 5 are never read. A field whose offset lies past the end of the segment
		/// decodes as zero.
		/// </summary>
		public static (ushort Voltage, byte Level, byte BootCount) FromBytes( ArraySegment<byte> bytes)
		{
			ushort voltage;
			byte level;
			byte bootCount;
			voltage = bytes.Count < 2 ? (ushort) 0 : bytes.GetUInt16(0, true);
			level = bytes.Count < 3 ? byte.MinValue : (byte) (bytes.Array[bytes.Offset + 2] & 127);
			bootCount = bytes.Count < 7 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 6] & 15);
			var flagRecordType = (byte) (bytes.Array[bytes.Offset + 7] & 192);
			// Any record-type value other than 1 throws PiccoloProtocolCommandException, which
			// stops the constructor before properties are set.
			if (flagRecordType >> 6 != 1) throw new PiccoloProtocolCommandException("Unexpected recordType value", null);
			return (voltage, level, bootCount);
		}

		/// <summary>
		/// The record count is bytes.Count / numBytesPerFrame, and leftover tail bytes are dropped,
		/// so 20 bytes at 8 per record give two instances and 4 unused bytes. A zero
		/// numBytesPerFrame throws on the division.
		/// </summary>
		public static IAfsReadBatteryUsageLogV1StartupFrame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			var result = new AfsReadBatteryUsageLogV1StartupFrame[bytes.Count / numBytesPerFrame];
			var index = 0;
			for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
			{
				if (bytes.Count - i < numBytesPerFrame) break;
				ArraySegment<byte> frameBytes;
				// A record under 8 bytes is copied into a zeroed 8-byte buffer so the fixed
				// offsets exist. A longer record is wrapped in place, and its extra bytes show in
				// GetBytes but are not parsed.
				if (numBytesPerFrame < 8)
				{
					var newFrameBytes = new byte[8];
					Array.Copy(bytes.Array, bytes.Offset + i, newFrameBytes, 0, numBytesPerFrame);
					frameBytes = new ArraySegment<byte>(newFrameBytes);
				}
				else
				{
					frameBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
				}

				result[index++] = new AfsReadBatteryUsageLogV1StartupFrame(frameBytes);
			}

			return result;
		}

		/// <summary>
		/// Compares decoded values and RecordType only, so frames that differ in the filler bytes 3
		/// to 5 are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (!(obj is AfsReadBatteryUsageLogV1StartupFrame other)) return false;
			return  
				object.Equals(this.Voltage, other.Voltage) &&
				object.Equals(this.Level, other.Level) &&
				object.Equals(this.BootCount, other.BootCount) &&
				object.Equals(this.RecordType, other.RecordType);
		}
	
		/// <summary>
		/// Uses the same fields as Equals, and each hash is multiplied by 397 before the XOR, so
		/// swapping the values of two fields gives the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return	 
				0 ^
				this.Voltage.GetHashCode() * 397 ^
				this.Level.GetHashCode() * 397 ^
				this.BootCount.GetHashCode() * 397 ^
				this.RecordType.GetHashCode() * 397;		
		}
	
		public override string ToString()
		{
			var sb = new StringBuilder("AfsReadBatteryUsageLogV1StartupFrame(");
			sb.Append($"Voltage: {this.Voltage}");
			sb.Append($", Level: {this.Level}");
			sb.Append($", BootCount: {this.BootCount}");
			sb.Append($", RecordType: {this.RecordType}");
			sb.Append(")");
			return sb.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => this._rawBytes;

		/// <summary>
		/// Only this accessor and AsStartupBaseFrame return the instance, and every other accessor
		/// returns null.
		/// </summary>
		public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => this;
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
		public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => null;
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
