/*
 * Decodes, validates and encodes one shutdown battery-log record of at least 10 bytes. The record
 * holds voltage, charge and streaming levels, audio output power, boot count, shutdown reason and
 * interval. The constructor runs FromBytes first, keeps the raw segment, then range-checks each
 * decoded value, so a record-type mismatch throws before any property is set. ToBytes writes the
 * fields in the order FromBytes reads them, and ArrayFromBytes slices a buffer of fixed-size
 * records into instances. Equality, hashing and ToString use only decoded values, and the As*
 * accessors return this only for the shutdown-V4 and shutdown-base views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class AfsReadBatteryUsageLogV1ShutdownV4Frame : IAfsReadBatteryUsageLogV1ShutdownV4Frame
	{
		/// <summary>
		/// Holds the segment that was passed in, which is a view and not a copy, so GetBytes shows
		/// the caller's array as it is when read, including any bytes past the tenth.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		public BatteryLogRecordTypes RecordType { get; } = BatteryLogRecordTypes.Shutdown;

		public ushort Voltage { get; }

		public byte Level { get; }

		public byte StateOfCharge { get; }

		public byte BleStreaming { get; }

		public byte NfmiStreaming { get; }

		public double AudioOutputPower { get; }

		public byte BootCount { get; }

		public ShutdownReasons ShutdownReason { get; }

		public byte Interval { get; }


		public AfsReadBatteryUsageLogV1ShutdownV4Frame(ArraySegment<byte> rawBytes)
		{
			var parsed = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			this.Voltage = parsed.Voltage;
			this.Level = parsed.Level;
			this.StateOfCharge = parsed.StateOfCharge;
			this.BleStreaming = parsed.BleStreaming;
			this.NfmiStreaming = parsed.NfmiStreaming;
			this.AudioOutputPower = parsed.AudioOutputPower;
			this.BootCount = parsed.BootCount;
			this.ShutdownReason = parsed.ShutdownReason;
			this.Interval = parsed.Interval;
			Voltage.ThrowIfOutOfBounds(nameof(Voltage), (ushort) 0, ushort.MaxValue);
			// The 7-bit mask in FromBytes lets through 0 to 127, so these upper limits of 100 are
			// what bound Level, StateOfCharge and both streaming values.
			Level.ThrowIfOutOfBounds(nameof(Level), byte.MinValue, (byte) 100);
			StateOfCharge.ThrowIfOutOfBounds(nameof(StateOfCharge), byte.MinValue, (byte) 100);
			BleStreaming.ThrowIfOutOfBounds(nameof(BleStreaming), byte.MinValue, (byte) 100);
			NfmiStreaming.ThrowIfOutOfBounds(nameof(NfmiStreaming), byte.MinValue, (byte) 100);
			AudioOutputPower.ThrowIfOutOfBounds(nameof(AudioOutputPower), 0d, 48d);
			BootCount.ThrowIfOutOfBounds(nameof(BootCount), byte.MinValue, (byte) 15);
			// Interval is masked to 6 bits (0 to 63) when decoded, and this check narrows it
			// further to 0 to 59.
			Interval.ThrowIfOutOfBounds(nameof(Interval), byte.MinValue, (byte) 59);
		}

		/// <summary>
		/// Always succeeds for this record kind, because its layout carries a state-of-charge byte
		/// at offset 3.
		/// </summary>
		public bool TryGetStateOfCharge(out byte value)
		{
			value = this.StateOfCharge;
			return true;
		}

		/// <summary>
		/// Writes, in order, the big-endian voltage, four single bytes, the fixed-point audio
		/// power, a zero byte, a packed boot-count/reason byte and a packed interval/record-type
		/// byte, then pads with zeros to at least 10 bytes. Arguments are not masked, so a
		/// bootCount above 15 or an interval above 63 sets bits that belong to the neighbouring
		/// field.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(ushort voltage, byte level, byte stateOfCharge, byte bleStreaming, byte nfmiStreaming, double audioOutputPower, byte bootCount, ShutdownReasons shutdownReason, byte interval)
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
				byteList.Add(stateOfCharge);
			}
			{
				byteList.Add(bleStreaming);
			}
			{
				byteList.Add(nfmiStreaming);
			}
			{
				bytes = PiccoloProtocolExtensions.ToFixedPointBytes(audioOutputPower, 0d, 48d, false, 6, 2);
				byteList.AddRange(bytes);
			}
			{
				byteList.Add(0);
			}
			{
				// The low nibble holds the boot count and the high nibble holds the shutdown
				// reason. For example, bootCount 3 and reason value 2 give 3 | 32 = 35.
				byte flags = 0;
				flags |= bootCount;
				flags |= (byte) ((int) shutdownReason << 4);
				byteList.Add(flags);
			}
			{
				// Setting bit 7 (128) marks record type 2, which FromBytes requires. For example,
				// interval 30 becomes 158, and decoding gives 158 & 63 = 30 and (158 & 192) >> 6 =
				// 2.
				byte flags = 0;
				flags |= interval;
				flags |= 128;
				byteList.Add(flags);
			}
			var length = byteList.Count;
			if (length < 10) byteList.AddRange(new byte[10 - length]);
			return byteList;
		}

		/// <summary>
		/// Each field decodes as zero when the segment is too short to reach its offset, and the
		/// returned tuple is what the constructor copies into properties.
		/// </summary>
		public static (ushort Voltage, byte Level, byte StateOfCharge, byte BleStreaming, byte NfmiStreaming, double AudioOutputPower, byte BootCount, ShutdownReasons ShutdownReason, byte Interval) FromBytes( ArraySegment<byte> bytes)
		{
			ushort voltage;
			byte level;
			byte stateOfCharge;
			byte bleStreaming;
			byte nfmiStreaming;
			double audioOutputPower;
			byte bootCount;
			ShutdownReasons shutdownReason;
			byte interval;
			voltage = bytes.Count < 2 ? (ushort) 0 : bytes.GetUInt16(0, true);
			level = bytes.Count < 3 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 2] & 127);
			stateOfCharge = bytes.Count < 4 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 3] & 127);
			bleStreaming = bytes.Count < 5 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 4] & 127);
			nfmiStreaming = bytes.Count < 6 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 5] & 127);
			// Audio power is read from offset 6 with the same 0 to 48 range and format arguments
			// that ToBytes passes when encoding it.
			audioOutputPower = bytes.Count < 7 ? 0d : PiccoloProtocolExtensions.GetDoubleFromFixedPointBytes(bytes, 6, 0d, 48d, false, 6, 2);
			bootCount = bytes.Count < 9 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 8] & 15);
			// Takes the upper nibble of byte 8 and shifts it down. A C# enum cast is not checked,
			// so a nibble with no matching ShutdownReasons member still yields a value.
			shutdownReason = (ShutdownReasons) (bytes.Count < 9 ? 0 : (byte) (bytes.Array[bytes.Offset + 8] & 240) >> 4);
			interval = bytes.Count < 10 ? (byte) 0 : (byte) (bytes.Array[bytes.Offset + 9] & 63);
			var flagRecordType = (byte) (bytes.Array[bytes.Offset + 9] & 192);
			// The top two bits of byte 9 must equal 2. Any other value throws
			// PiccoloProtocolCommandException, which also aborts the constructor.
			if (flagRecordType >> 6 != 2) throw new PiccoloProtocolCommandException("Unexpected recordType value", null);
			return (voltage, level, stateOfCharge, bleStreaming, nfmiStreaming, audioOutputPower, bootCount, shutdownReason, interval);
		}

		/// <summary>
		/// Cuts the buffer into consecutive records of numBytesPerFrame bytes. Integer division
		/// sizes the array, and the break drops a trailing partial record, so 25 bytes at 10 per
		/// record give two instances. A numBytesPerFrame of zero throws on the division.
		/// </summary>
		public static IAfsReadBatteryUsageLogV1ShutdownV4Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			var result = new AfsReadBatteryUsageLogV1ShutdownV4Frame[bytes.Count / numBytesPerFrame];
			var index = 0;
			for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
			{
				if (bytes.Count - i < numBytesPerFrame) break;
				ArraySegment<byte> frameBytes;
				// A shorter record is copied into a zero-filled 10-byte buffer so that every
				// offset the decoder reads exists. A record of 10 or more bytes is wrapped in
				// place without copying.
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

				result[index++] = new AfsReadBatteryUsageLogV1ShutdownV4Frame(frameBytes);
			}

			return result;
		}

		/// <summary>
		/// Frames are equal when every decoded value and RecordType match, even if their raw bytes
		/// differ. An object of another frame class never compares equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (!(obj is AfsReadBatteryUsageLogV1ShutdownV4Frame other)) return false;
			return  
				object.Equals(this.Voltage, other.Voltage) &&
				object.Equals(this.Level, other.Level) &&
				object.Equals(this.StateOfCharge, other.StateOfCharge) &&
				object.Equals(this.BleStreaming, other.BleStreaming) &&
				object.Equals(this.NfmiStreaming, other.NfmiStreaming) &&
				object.Equals(this.AudioOutputPower, other.AudioOutputPower) &&
				object.Equals(this.BootCount, other.BootCount) &&
				object.Equals(this.ShutdownReason, other.ShutdownReason) &&
				object.Equals(this.Interval, other.Interval) &&
				object.Equals(this.RecordType, other.RecordType);
		}
	
		/// <summary>
		/// Multiplication binds tighter than XOR, so each field hash is scaled by 397 on its own
		/// and the result does not depend on field order. The fields are the same as in Equals, so
		/// equal frames hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return	 
				0 ^
				this.Voltage.GetHashCode() * 397 ^
				this.Level.GetHashCode() * 397 ^
				this.StateOfCharge.GetHashCode() * 397 ^
				this.BleStreaming.GetHashCode() * 397 ^
				this.NfmiStreaming.GetHashCode() * 397 ^
				this.AudioOutputPower.GetHashCode() * 397 ^
				this.BootCount.GetHashCode() * 397 ^
				this.ShutdownReason.GetHashCode() * 397 ^
				this.Interval.GetHashCode() * 397 ^
				this.RecordType.GetHashCode() * 397;		
		}
	
		public override string ToString()
		{
			var sb = new StringBuilder("AfsReadBatteryUsageLogV1ShutdownV4Frame(");
			sb.Append($"Voltage: {this.Voltage}");
			sb.Append($", Level: {this.Level}");
			sb.Append($", StateOfCharge: {this.StateOfCharge}");
			sb.Append($", BleStreaming: {this.BleStreaming}");
			sb.Append($", NfmiStreaming: {this.NfmiStreaming}");
			sb.Append($", AudioOutputPower: {this.AudioOutputPower}");
			sb.Append($", BootCount: {this.BootCount}");
			sb.Append($", ShutdownReason: {this.ShutdownReason}");
			sb.Append($", Interval: {this.Interval}");
			sb.Append($", RecordType: {this.RecordType}");
			sb.Append(")");
			return sb.ToString();
		}

		public IReadOnlyList<byte> GetBytes() => this._rawBytes;

		/// <summary>
		/// Only this accessor and AsShutdownBaseFrame return the instance. The rest return null, so
		/// callers can test the record kind without casting.
		/// </summary>
		public IAfsReadBatteryUsageLogV1ShutdownV4Frame AsShutdownV4Frame() => this;
		public IAfsReadBatteryUsageLogV1DefaultFrame AsDefaultFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicFrame AsPeriodicFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV2aFrame AsPeriodicV2aFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV3Frame AsPeriodicV3Frame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV4Frame AsPeriodicV4Frame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicV4aFrame AsPeriodicV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownFrame AsShutdownFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV2aFrame AsShutdownV2aFrame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV3Frame AsShutdownV3Frame() => null;
		public IAfsReadBatteryUsageLogV1ShutdownV4aFrame AsShutdownV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupFrame AsStartupFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupV2aFrame AsStartupV2aFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupV3Frame AsStartupV3Frame() => null;
		public IAfsReadBatteryUsageLogV1StartupV4Frame AsStartupV4Frame() => null;
		public IAfsReadBatteryUsageLogV1StartupV4aFrame AsStartupV4aFrame() => null;
		public IAfsReadBatteryUsageLogV1TimestampFrame AsTimestampFrame() => null;

		public IAfsReadBatteryUsageLogV1ShutdownBaseFrame AsShutdownBaseFrame() => this;
		public IAfsReadBatteryUsageLogV1DefaultBaseFrame AsDefaultBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1PeriodicBaseFrame AsPeriodicBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1StartupBaseFrame AsStartupBaseFrame() => null;
		public IAfsReadBatteryUsageLogV1TimestampBaseFrame AsTimestampBaseFrame() => null;
	}
}
