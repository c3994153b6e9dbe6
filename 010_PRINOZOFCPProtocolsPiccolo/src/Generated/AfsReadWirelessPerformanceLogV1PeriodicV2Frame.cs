using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System.Collections.ObjectModel;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Programmers.Connection;
using System.IO;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Serialization;

#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// This is one decoded 26-byte periodic wireless performance log record, format version 4. It
	/// is immutable once constructed, and the constructor throws when the header or any field range
	/// is invalid.
	/// </summary>
	internal class AfsReadWirelessPerformanceLogV1PeriodicV2Frame : IAfsReadWirelessPerformanceLogV1PeriodicV2Frame
	{
		private readonly ArraySegment<byte> _rawBytes;

		#region Format Constants
    
	    
	    /// <summary>
		/// Constant representing the <see cref="FormatVersionBle"/> for this frame. The value is '4'. (Enumerated from: 'FormatVersionBle4')
		/// </summary>
		public static byte FormatVersionBle { get; } = 4;

		/// <summary>
		/// Constant representing the <see cref="RecordType"/> for this frame. The value is 'Periodic'. (Enumerated from: 'Periodic')
		/// </summary>
		public static WirelessPerformanceLogRecordTypes RecordType { get; } = WirelessPerformanceLogRecordTypes.Periodic;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor that parses raw bytes.
		/// </summary>
		/// <param name="rawBytes">
		/// The raw bytes containing data for up to one frame of <see cref="AfsReadWirelessPerformanceLogV1PeriodicV2Frame"/>.
		/// 
		/// <para/> The data is parsed according to the structure specified in the AFSInformationSSManual (v13.0.0180-3).
		/// </param>
		/// <exception cref="System.IO.EndOfStreamException"> In case the <paramref name="rawBytes"/> contain an incomplete frame. </exception>
		public AfsReadWirelessPerformanceLogV1PeriodicV2Frame(ArraySegment<byte> rawBytes)
		{
			// All fields are parsed first and validated afterwards. A failed check therefore
			// throws after parsing, and no instance escapes with out-of-range values.
			var from = FromBytes(rawBytes);

			// The segment is stored as given; GetBytes returns it. For frames built by
			// ArrayFromBytes from short records, this is the padded 26-byte copy rather than the
			// original bytes.
			this._rawBytes = rawBytes;
			this.DateTime = from.DateTime;
			this.MaxSimultaneousConnections = from.MaxSimultaneousConnections;
			this.BondsUpdated = from.BondsUpdated;
			this.BondedDevicesBitmask = from.BondedDevicesBitmask;
			this.PercentConnectionTimePhone = from.PercentConnectionTimePhone;
			this.PercentConnectionTimeMobileApp = from.PercentConnectionTimeMobileApp;
			this.PercentConnectionTimeOtherHa = from.PercentConnectionTimeOtherHa;
			this.NumDisconnects = from.More.NumDisconnects;
			this.NumStreamStartsBroadcast = from.More.NumStreamStartsBroadcast;
			this.NumStreamStartsNonBroadcast = from.More.NumStreamStartsNonBroadcast;
			this.MinActiveOrders = from.More.MinActiveOrders;
			this.MaxActiveOrders = from.More.MaxActiveOrders;
			this.PacketErrorRateMaximum = from.More.PacketErrorRateMaximum;
			this.PacketErrorRateAverage = from.More.PacketErrorRateAverage;
			this.GfpKeyWriteCount = from.More.More.GfpKeyWriteCount;
			this.GfpAccountKeyIsNonZero = from.More.More.GfpAccountKeyIsNonZero;
			this.GfpEventMask = from.More.More.GfpEventMask;
			this.MinimumFreeHeap = from.More.More.MinimumFreeHeap;
			this.MinimumUnusedStack = from.More.More.MinimumUnusedStack;
			this.TaskId = from.More.More.TaskId;
			this.PercentTimeStreaming = from.More.More.PercentTimeStreaming;

			this.MaxSimultaneousConnections.ThrowIfOutOfBounds("MaxSimultaneousConnections", 0, 127);
			// This length check is what rejects a buffer shorter than 8 bytes, because FromBytes
			// returns an empty bitmask in that case.
			if (this.BondedDevicesBitmask.Count != 2) throw new ArgumentOutOfRangeException("BondedDevicesBitmask", $"Invalid data length of '{this.BondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			this.PercentConnectionTimePhone.ThrowIfOutOfBounds("PercentConnectionTimePhone", 0, 100);
			this.PercentConnectionTimeMobileApp.ThrowIfOutOfBounds("PercentConnectionTimeMobileApp", 0, 100);
			this.PercentConnectionTimeOtherHa.ThrowIfOutOfBounds("PercentConnectionTimeOtherHa", 0, 100);
			this.NumDisconnects.ThrowIfOutOfBounds("NumDisconnects", 0, 255);
			this.NumStreamStartsBroadcast.ThrowIfOutOfBounds("NumStreamStartsBroadcast", 0, 255);
			this.NumStreamStartsNonBroadcast.ThrowIfOutOfBounds("NumStreamStartsNonBroadcast", 0, 255);
			// The 4-bit fields are masked during parsing, so parsed values always lie in 0-15. The
			// percentages are the checks that can actually reject data.
			this.MinActiveOrders.ThrowIfOutOfBounds("MinActiveOrders", 0, 15);
			this.MaxActiveOrders.ThrowIfOutOfBounds("MaxActiveOrders", 0, 15);
			this.PacketErrorRateMaximum.ThrowIfOutOfBounds("PacketErrorRateMaximum", 0, 15);
			this.PacketErrorRateAverage.ThrowIfOutOfBounds("PacketErrorRateAverage", 0, 15);
			this.GfpKeyWriteCount.ThrowIfOutOfBounds("GfpKeyWriteCount", 0, 3);
			this.GfpEventMask.ThrowIfOutOfBounds("GfpEventMask", 0, 31);
			// These checks reject buffers shorter than 19 and 21 bytes respectively, for the same
			// reason as the bitmask check.
			if (this.MinimumFreeHeap.Count != 2) throw new ArgumentOutOfRangeException("MinimumFreeHeap", $"Invalid data length of '{this.MinimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			if (this.MinimumUnusedStack.Count != 2) throw new ArgumentOutOfRangeException("MinimumUnusedStack", $"Invalid data length of '{this.MinimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			// This version allows 0 to 100 only, so any other byte value in this field makes the
			// record invalid.
			this.PercentTimeStreaming.ThrowIfOutOfBounds("PercentTimeStreaming", 0, 100);
		}
		#endregion
#pragma warning disable CS0108
		#region Public Properties

		/// <summary>
		/// // The current datetime (UTC) on the aFS when this entry was created. ('DateTime' from element type 'DateTime')
		/// <para> Type 'UInt32_Timestamp_in_seconds_from_1_Jan_2000_UTC'. </para>
		/// <para> Minimum length: 4 byte(s). Maximum length: 4 byte(s). </para>
		/// </summary>
		public DateTimeOffset DateTime { get; }


		/// <summary>
		/// **0-120** indicates the maximum (peak simultaneous) BLE connections since device boot. ('MaxSimultaneousConnections' from element type 'MaxSimultaneousConnections')
		/// <para> Type 'UInt8_Bit_0_through_6'. </para>
		/// <para> Minimum length: 7 bit(s). Maximum length: 7 bit(s). </para>
		/// <para> Valid values: 0 to 127 </para>
		/// </summary>
		public byte MaxSimultaneousConnections { get; }


		/// <summary>
		/// ('BondsUpdated' from element type 'BondsUpdated')
		/// <para> Type 'Bit_7'. </para>
		/// <para> Length: 1 bit(s). </para>
		/// </summary>
		public bool BondsUpdated { get; }


		/// <summary>
		/// ('BondedDevicesBitmask' from element type 'BondedDevicesBitmask')
		/// <para> Type 'UInt8seq_LeastSignificantBits_first'. </para>
		/// <para> Length based on data in this frame. </para>
		/// </summary>
		public IReadOnlyList<byte> BondedDevicesBitmask { get; }


		/// <summary>
		/// Percentage (**0-100**) of connect time declaring the phone as the iOS/Android companion. ('PercentConnectionTimePhone' from element type 'PercentConnectionTimePhone')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 100 </para>
		/// </summary>
		public byte PercentConnectionTimePhone { get; }


		/// <summary>
		/// Percentage (**0-100**) of connect time declaring the app on a Windows or Mac machine as the iOS/Android companion. ('PercentConnectionTimeMobileApp' from element type 'PercentConnectionTimeMobileApp')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 100 </para>
		/// </summary>
		public byte PercentConnectionTimeMobileApp { get; }


		/// <summary>
		/// ('PercentConnectionTimeOtherHa' from element type 'PercentConnectionTimeOtherHa')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 100 </para>
		/// </summary>
		public byte PercentConnectionTimeOtherHa { get; }


		/// <summary>
		/// The number of times the connection to Phone/Tablet was lost. 0-254 Num disconnects, Overrun = 255 ('NumDisconnects' from element type 'NumDisconnects')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 255 </para>
		/// </summary>
		public byte NumDisconnects { get; }


		/// <summary>
		/// The number of times the aFS has initiated a broadcast to the companion 'Windows Mac app'. 0-254 num streams, overrun = 255. ('NumStreamStartsBroadcast' from element type 'NumStreamStartsBroadcast')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 255 </para>
		/// </summary>
		public byte NumStreamStartsBroadcast { get; }


		/// <summary>
		/// The number of times the aFS has initiated a stream to any device other than the companion 'Windows Mac app'. 0-254 num streams, overrun = 255. ('NumStreamStartsNonBroadcast' from element type 'NumStreamStartsNonBroadcast')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 255 </para>
		/// </summary>
		public byte NumStreamStartsNonBroadcast { get; }


		/// <summary>
		/// Minimum number of simultaneous BLE connections running during the log window. This value isn't overwritten if the number of simultaneous connections is ever zero. **0-14** minimum simultaneous connections, **15** overrun ('MinActiveOrders' from element type 'MinActiveOrders')
		/// <para> Type 'UInt8_Bit_0_through_3'. </para>
		/// <para> Minimum length: 4 bit(s). Maximum length: 4 bit(s). </para>
		/// <para> Valid values: 0 to 15 </para>
		/// </summary>
		public byte MinActiveOrders { get; }


		/// <summary>
		/// Maximum number of simultaneous BLE connections running during the log window. This value is overwritten if the number of simultaneous connections is ever zero. **0-14** maximum simultaneous connections, **15** overrun ('MaxActiveOrders' from element type 'MaxActiveOrders')
		/// <para> Type 'UInt8_Bit_4_through_7'. </para>
		/// <para> Minimum length: 4 bit(s). Maximum length: 4 bit(s). </para>
		/// <para> Valid values: 0 to 15 </para>
		/// </summary>
		public byte MaxActiveOrders { get; }


		/// <summary>
		/// Maximum observed packet error rate.  The error rate is calculated one time per window event. ('PacketErrorRateMaximum' from element type 'PacketErrorRateMaximum')
		/// <para> Type 'UInt8_Bit_0_through_3'. </para>
		/// <para> Minimum length: 4 bit(s). Maximum length: 4 bit(s). </para>
		/// <para> Valid values: 0 to 15 </para>
		/// </summary>
		public byte PacketErrorRateMaximum { get; }


		/// <summary>
		/// Average observed packet error rate.  The error rate is sampled one time per window event and may be 0 or 1. ('PacketErrorRateAverage' from element type 'PacketErrorRateAverage')
		/// <para> Type 'UInt8_Bit_4_through_7'. </para>
		/// <para> Minimum length: 4 bit(s). Maximum length: 4 bit(s). </para>
		/// <para> Valid values: 0 to 15 </para>
		/// </summary>
		public byte PacketErrorRateAverage { get; }


		/// <summary>
		/// Number of times the GFP configuration write was retried.  This may assist with gating usage based on the writer of GFP.  Retries are set to the device aFS by writeV1 commands. 0 tries is never set. **0-2** number of retries, **3** overrun ('GfpKeyWriteCount' from element type 'GfpKeyWriteCount')
		/// <para> Type 'UInt8_Bit_0_through_1'. </para>
		/// <para> Minimum length: 2 bit(s). Maximum length: 2 bit(s). </para>
		/// <para> Valid values: 0 to 3 </para>
		/// </summary>
		public byte GfpKeyWriteCount { get; }


		/// <summary>
		/// If the GFP configuration is set to 0 then this is `False`. This may assist with gating usage based on the writer of GFP.  Clearing GFP is done by sending 0. ('GfpAccountKeyIsNonZero' from element type 'GfpAccountKeyIsNonZero')
		/// <para> Type 'Bit_2'. </para>
		/// <para> Length: 1 bit(s). </para>
		/// </summary>
		public bool GfpAccountKeyIsNonZero { get; }


		/// <summary>
		/// Bit 0: GFP is Non-Zero. This value may be overwritten to indicate 31 if an unexpected number of GFP writes have occurred. Bit 1:  6 connects without Authentication Bit 2:  1 addition of the 5th device Bit 3: 1 gdo task overrun Bit 4: any infineon task overrun ('GfpEventMask' from element type 'GfpEventMask')
		/// <para> Type 'UInt8_Bit_3_through_7'. </para>
		/// <para> Minimum length: 5 bit(s). Maximum length: 5 bit(s). </para>
		/// <para> Valid values: 0 to 31 </para>
		/// </summary>
		public byte GfpEventMask { get; }


		/// <summary>
		/// Smallest quantity of free heap observed during the reporting window. ('MinimumFreeHeap' from element type 'MinimumFreeHeap')
		/// <para> Type 'UInt8seq_2_bytes_MSB_order_0xFFFF_overrun'. </para>
		/// <para> Minimum length: 2 byte(s). Maximum length: 2 byte(s). </para>
		/// </summary>
		public IReadOnlyList<byte> MinimumFreeHeap { get; }


		/// <summary>
		/// Smallest quantity of free stack observed during the reporting window. ('MinimumUnusedStack' from element type 'MinimumUnusedStack')
		/// <para> Type 'UInt8seq_2_bytes_MSB_order_0xFFFF_overrun'. </para>
		/// <para> Minimum length: 2 byte(s). Maximum length: 2 byte(s). </para>
		/// </summary>
		public IReadOnlyList<byte> MinimumUnusedStack { get; }


		/// <summary>
		/// (See PERF_TASK_ID_*). This is the infineon task which overran it's stack. Overruns sets off the GFP mask overrun event. OVERRUN = 31. ('TaskId' from element type 'TaskId')
		/// <para> Type 'UInt8_As_enum_BleTaskIds_All_bits_required'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// </summary>
		public BleTaskIds TaskId { get; }


		/// <summary>
		/// **0-100** seconds the aFS was in a stream state (such as broadcast or beacon stream), **254** overrun. ('PercentTimeStreaming' from element type 'PercentTimeStreaming')
		/// <para> Type 'UInt8'. </para>
		/// <para> Length: 1 byte(s). </para>
		/// <para> Valid values: 0 to 100 </para>
		/// </summary>
		public byte PercentTimeStreaming { get; }
		#endregion
#pragma warning restore CS0108

		#region Interface member implementations
		/// <summary>
		/// The broadcast count is always present in this record version, so this always succeeds.
		/// </summary>
		public bool TryGetNumStreamStartsBroadcast(out byte value)
		{
			value = NumStreamStartsBroadcast;
			return true;
		}

		/// <summary>
		/// This record version has no combined stream-start count. Callers get false and a zero
		/// value.
		/// </summary>
		public bool TryGetNumStreamStarts(out byte value)
		{
			value = default;
			return false;
		}
		#endregion
	    
	    #region Static Conversion from Logical Data
	    
	    /// <summary>
		/// Converts the given logical data into bytes.
		/// </summary>
		/// <returns>
		/// The raw bytes representing the logical content of the frame. The raw bytes are structured according to the
		/// specification for AFSInformationSSManual (v13.0.0180-3).
		/// </returns>
		public static IReadOnlyList<byte> ToBytes(
			DateTimeOffset dateTime,
			byte maxSimultaneousConnections,
			bool bondsUpdated,
			IReadOnlyList<byte> bondedDevicesBitmask,
			byte percentConnectionTimePhone,
			byte percentConnectionTimeMobileApp,
			byte percentConnectionTimeOtherHa,
			byte numDisconnects,
			byte numStreamStartsBroadcast,
			byte numStreamStartsNonBroadcast,
			byte minActiveOrders,
			byte maxActiveOrders,
			byte packetErrorRateMaximum,
			byte packetErrorRateAverage,
			byte gfpKeyWriteCount,
			bool gfpAccountKeyIsNonZero,
			byte gfpEventMask,
			IReadOnlyList<byte> minimumFreeHeap,
			IReadOnlyList<byte> minimumUnusedStack,
			BleTaskIds taskId,
			byte percentTimeStreaming)
		{
			var __bytes = new List<byte>();

			// The timestamp is written as whole seconds since DateTimeElementDefinition.UtcEpoch,
			// as 4 big-endian bytes. Fractional seconds are truncated by the cast, so a round trip
			// loses sub-second precision.
			__bytes.AddRange(((uint)dateTime.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
			byte b0 = 0;
			// The header byte puts FormatVersionBle (4) in bits 0-5 and RecordType (1 << 6 = 64)
			// in bits 6-7, giving 0x44. This must match the checks in FromBytes.
			b0 |= 4;
			b0 |= 64;
			__bytes.Add(b0);
			b0 = 0;
			// Byte 5 holds MaxSimultaneousConnections in bits 0-6 and BondsUpdated in bit 7. For
			// example, 5 connections with bonds updated gives 0x85.
			b0 |= maxSimultaneousConnections;
			if (bondsUpdated) b0 |= 128;
			__bytes.Add(b0);
			// Only the three byte-sequence lengths are checked while encoding. Numeric ranges are
			// enforced when the bytes are decoded by the constructor.
			if (bondedDevicesBitmask.Count != 2) throw new ArgumentOutOfRangeException("bondedDevicesBitmask", $"Invalid data length of '{bondedDevicesBitmask.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			__bytes.AddRange(bondedDevicesBitmask);
			if (bondedDevicesBitmask.Count < 1) __bytes.AddRange(new byte[1 - bondedDevicesBitmask.Count * 2]);
			__bytes.AddRange(percentConnectionTimePhone.ToBigEndianBytes(1));
			__bytes.AddRange(percentConnectionTimeMobileApp.ToBigEndianBytes(1));
			__bytes.AddRange(percentConnectionTimeOtherHa.ToBigEndianBytes(1));
			__bytes.AddRange(numDisconnects.ToBigEndianBytes(1));
			__bytes.AddRange(numStreamStartsBroadcast.ToBigEndianBytes(1));
			__bytes.AddRange(numStreamStartsNonBroadcast.ToBigEndianBytes(1));
			b0 = 0;
			b0 |= minActiveOrders;
			// MinActiveOrders takes the low nibble and MaxActiveOrders the high nibble. For
			// example, min 3 and max 9 gives 0x93. Each must fit in 4 bits to keep the nibbles
			// apart.
			b0 |= (byte)(maxActiveOrders << 4);
			__bytes.Add(b0);
			b0 = 0;
			b0 |= packetErrorRateMaximum;
			// The packet error rates are packed the same way as the order counts: the maximum in
			// the low nibble and the average in the high nibble of byte 15.
			b0 |= (byte)(packetErrorRateAverage << 4);
			__bytes.Add(b0);
			b0 = 0;
			// Byte 16 holds GfpKeyWriteCount in bits 0-1, GfpAccountKeyIsNonZero in bit 2 and
			// GfpEventMask in bits 3-7. For example, a count of 2, a non-zero key and a mask of 5
			// gives 2 | 4 | 40 = 0x2E.
			b0 |= gfpKeyWriteCount;
			if (gfpAccountKeyIsNonZero) b0 |= 4;
			b0 |= (byte)(gfpEventMask << 3);
			__bytes.Add(b0);
			if (minimumFreeHeap.Count != 2) throw new ArgumentOutOfRangeException("minimumFreeHeap", $"Invalid data length of '{minimumFreeHeap.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			__bytes.AddRange(minimumFreeHeap);
			if (minimumFreeHeap.Count < 1) __bytes.AddRange(new byte[1 - minimumFreeHeap.Count * 2]);
			if (minimumUnusedStack.Count != 2) throw new ArgumentOutOfRangeException("minimumUnusedStack", $"Invalid data length of '{minimumUnusedStack.Count}'. The buffer should have at least 2 byte(s) and at most 2 byte(s).");
			__bytes.AddRange(minimumUnusedStack);
			if (minimumUnusedStack.Count < 1) __bytes.AddRange(new byte[1 - minimumUnusedStack.Count * 2]);
			__bytes.AddRange(((int)taskId).ToBigEndianBytes(1));
			__bytes.AddRange(percentTimeStreaming.ToBigEndianBytes(1));
			// The fields end at offset 22, so three zero bytes pad the record to its fixed 26-byte
			// size.
			if (__bytes.Count < 26) __bytes.AddRange(new byte[26 - __bytes.Count]);

			return __bytes;
		}
	    #endregion

		#region Static Conversion to Logical Data

		/// <summary>
		/// Converts the given bytes into logical data.
		/// </summary>
		/// <param name="bytes">
		/// The raw bytes containing a frame. The data needs to be structured according to the
		/// specification for AFSInformationSSManual (v13.0.0180-3).
		/// </param>
		/// <exception cref="System.IO.EndOfStreamException"> In case the <paramref name="bytes"/> contain an incomplete frame. </exception>
		/// <returns> Frame 'WirelessPerformanceLogRecordBase' version 2 </returns>
		public static (
			DateTimeOffset DateTime,
			byte MaxSimultaneousConnections,
			bool BondsUpdated,
			IReadOnlyList<byte> BondedDevicesBitmask,
			byte PercentConnectionTimePhone,
			byte PercentConnectionTimeMobileApp,
			byte PercentConnectionTimeOtherHa,
			(
				byte NumDisconnects,
				byte NumStreamStartsBroadcast,
				byte NumStreamStartsNonBroadcast,
				byte MinActiveOrders,
				byte MaxActiveOrders,
				byte PacketErrorRateMaximum,
				byte PacketErrorRateAverage,
				(
					byte GfpKeyWriteCount,
					bool GfpAccountKeyIsNonZero,
					byte GfpEventMask,
					IReadOnlyList<byte> MinimumFreeHeap,
					IReadOnlyList<byte> MinimumUnusedStack,
					BleTaskIds TaskId,
					byte PercentTimeStreaming
				) More
			) More
		) FromBytes(ArraySegment<byte> bytes)
		{
			// Each field is decoded only when the buffer reaches its end offset. Shorter buffers
			// yield default values or empty arrays instead of reading past the data. Offsets used:
			// 0-3 timestamp, 4 header, 5 connections and bonds, 6-7 bonded bitmask, 8-10
			// percentages, 11-13 counters, 14-16 packed nibbles and bits, 17-18 heap, 19-20 stack,
			// 21 task id, 22 streaming.
			var __DateTime = bytes.Count < 4 ? default : DateTimeElementDefinition.UtcEpoch.AddSeconds(bytes.GetUInt32(0, true));
			// Byte 4 is the record header. Its low 6 bits hold the format version and must equal
			// FormatVersionBle (4). This is read before any field past the timestamp, so a record
			// of another format or type is rejected before its fields are used.
			if ((byte)(bytes.Array[bytes.Offset + 4] & 63) != 4) throw new PiccoloProtocolCommandException($"Unexpected formatVersionBle value", null);
			// The top 2 bits of byte 4 hold the record type, which must be 1 for a periodic
			// record. With version 4 the whole header byte is 0x44; ToBytes writes the same value.
			if ((byte)((bytes.Array[bytes.Offset + 4] & 192) >> 6) != 1) throw new PiccoloProtocolCommandException($"Unexpected recordType value", null);
			var __MaxSimultaneousConnections = bytes.Count < 6 ? default : (byte)(bytes.Array[bytes.Offset + 5] & 127);
			var __BondsUpdated = bytes.Count >= 6 && (bytes.Array[bytes.Offset + 5] & 128) > 0;
			// TakeRange(6, 8) takes the two bytes at offsets 6 and 7, so a complete record always
			// produces a 2-byte list.
			var __BondedDevicesBitmask = bytes.Count < 8 ? Array.Empty<byte>() : bytes.TakeRange(6, 8).ToArray();
			var __PercentConnectionTimePhone = bytes.Count < 9 ? default : bytes.Array[bytes.Offset + 8];
			var __PercentConnectionTimeMobileApp = bytes.Count < 10 ? default : bytes.Array[bytes.Offset + 9];
			var __PercentConnectionTimeOtherHa = bytes.Count < 11 ? default : bytes.Array[bytes.Offset + 10];
			var __NumDisconnects = bytes.Count < 12 ? default : bytes.Array[bytes.Offset + 11];
			var __NumStreamStartsBroadcast = bytes.Count < 13 ? default : bytes.Array[bytes.Offset + 12];
			var __NumStreamStartsNonBroadcast = bytes.Count < 14 ? default : bytes.Array[bytes.Offset + 13];
			var __MinActiveOrders = bytes.Count < 15 ? default : (byte)(bytes.Array[bytes.Offset + 14] & 15);
			var __MaxActiveOrders = bytes.Count < 15 ? default : (byte)((bytes.Array[bytes.Offset + 14] & 240) >> 4);
			var __PacketErrorRateMaximum = bytes.Count < 16 ? default : (byte)(bytes.Array[bytes.Offset + 15] & 15);
			var __PacketErrorRateAverage = bytes.Count < 16 ? default : (byte)((bytes.Array[bytes.Offset + 15] & 240) >> 4);
			var __GfpKeyWriteCount = bytes.Count < 17 ? default : (byte)(bytes.Array[bytes.Offset + 16] & 3);
			var __GfpAccountKeyIsNonZero = bytes.Count >= 17 && (bytes.Array[bytes.Offset + 16] & 4) > 0;
			var __GfpEventMask = bytes.Count < 17 ? default : (byte)((bytes.Array[bytes.Offset + 16] & 248) >> 3);
			// The heap and stack minimums are kept as raw 2-byte sequences rather than combined
			// into a number.
			var __MinimumFreeHeap = bytes.Count < 19 ? Array.Empty<byte>() : bytes.TakeRange(17, 19).ToArray();
			var __MinimumUnusedStack = bytes.Count < 21 ? Array.Empty<byte>() : bytes.TakeRange(19, 21).ToArray();
			// A missing task byte maps to enum value 0. Any other byte value is cast to the enum
			// whether or not it is defined.
			var __TaskId = (BleTaskIds)(bytes.Count < 22 ? 0 : bytes.Array[bytes.Offset + 21]);
			var __PercentTimeStreaming = bytes.Count < 23 ? default : bytes.Array[bytes.Offset + 22];
			return (
				__DateTime,
				__MaxSimultaneousConnections,
				__BondsUpdated,
				__BondedDevicesBitmask,
				__PercentConnectionTimePhone,
				__PercentConnectionTimeMobileApp,
				__PercentConnectionTimeOtherHa,
				(
					__NumDisconnects,
					__NumStreamStartsBroadcast,
					__NumStreamStartsNonBroadcast,
					__MinActiveOrders,
					__MaxActiveOrders,
					__PacketErrorRateMaximum,
					__PacketErrorRateAverage,
					(
						__GfpKeyWriteCount,
						__GfpAccountKeyIsNonZero,
						__GfpEventMask,
						__MinimumFreeHeap,
						__MinimumUnusedStack,
						__TaskId,
						__PercentTimeStreaming
					)
				)
			);
		}
		#endregion

		#region Static Conversion to Frame Collection

		/// <summary>
		/// Converts the given bytes into a collection of frames.
		/// </summary>
		/// <param name="bytes"> The bytes containing the collection of frames. </param>
		/// <param name="numBytesPerFrame"> This byte-count determines the collection of bytes passed to each Frames 'FromBytes' method. </param>
		public static IAfsReadWirelessPerformanceLogV1PeriodicV2Frame[] ArrayFromBytes(ArraySegment<byte> bytes, ushort numBytesPerFrame)
		{
			// The collection is sized to whole frames only. A trailing remainder shorter than
			// numBytesPerFrame is dropped. For example, 60 bytes at 26 per frame gives 2 frames
			// and ignores 8 bytes. A numBytesPerFrame of zero throws DivideByZeroException here.
			var collection = new AfsReadWirelessPerformanceLogV1PeriodicV2Frame[bytes.Count / numBytesPerFrame];

			int collectionIndex = 0;
            ArraySegment<byte> remainingBytes;
			for (var i = 0; i < bytes.Count; i += numBytesPerFrame)
			{
				// This stops at a partial last frame, which keeps the loop in step with the array
				// length computed above.
				if (bytes.Count - i < numBytesPerFrame) break;

				// When a record on the wire is shorter than 26 bytes, it is copied into a
				// zero-filled 26-byte buffer so every field offset up to 22 can be read. Any field
				// beyond numBytesPerFrame then decodes as zero. For example, with 20 bytes per
				// frame, MinimumUnusedStack gets its first byte from the input and its second as
				// 0, and TaskId and PercentTimeStreaming are 0.
				if (numBytesPerFrame < 26)
				{
					var frameBytes = new byte[26];
					Array.Copy(bytes.Array, bytes.Offset + i, frameBytes, 0, numBytesPerFrame);
					remainingBytes = new ArraySegment<byte>(frameBytes);
				}
				else
				{
					// Frames of 26 bytes or more are wrapped in place without copying, so they
					// share the caller's array. Bytes past offset 25 are carried in GetBytes but
					// are never decoded.
					remainingBytes = new ArraySegment<byte>(bytes.Array, bytes.Offset + i, numBytesPerFrame);
				}

				collection[collectionIndex++] = new AfsReadWirelessPerformanceLogV1PeriodicV2Frame(remainingBytes);
			}

			return collection;
		}
		#endregion
	    
		#region Equals, GetHashCode and ToString

		/// <summary>
		/// Compares this object with the supplied object for equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(this, obj))
			    return true;

			if (!(obj is AfsReadWirelessPerformanceLogV1PeriodicV2Frame chosen))
				return false;

			// Scalar fields compare by value. The byte lists are compared element by element.
			return
				(this.DateTime.Equals(chosen.DateTime)) &&
				(this.MaxSimultaneousConnections.Equals(chosen.MaxSimultaneousConnections)) &&
				(this.BondsUpdated.Equals(chosen.BondsUpdated)) &&
				(this.BondedDevicesBitmask.SequenceEqual(chosen.BondedDevicesBitmask)) &&
				(this.PercentConnectionTimePhone.Equals(chosen.PercentConnectionTimePhone)) &&
				(this.PercentConnectionTimeMobileApp.Equals(chosen.PercentConnectionTimeMobileApp)) &&
				(this.PercentConnectionTimeOtherHa.Equals(chosen.PercentConnectionTimeOtherHa)) &&
				(this.NumDisconnects.Equals(chosen.NumDisconnects)) &&
				(this.NumStreamStartsBroadcast.Equals(chosen.NumStreamStartsBroadcast)) &&
				(this.NumStreamStartsNonBroadcast.Equals(chosen.NumStreamStartsNonBroadcast)) &&
				(this.MinActiveOrders.Equals(chosen.MinActiveOrders)) &&
				(this.MaxActiveOrders.Equals(chosen.MaxActiveOrders)) &&
				(this.PacketErrorRateMaximum.Equals(chosen.PacketErrorRateMaximum)) &&
				(this.PacketErrorRateAverage.Equals(chosen.PacketErrorRateAverage)) &&
				(this.GfpKeyWriteCount.Equals(chosen.GfpKeyWriteCount)) &&
				(this.GfpAccountKeyIsNonZero.Equals(chosen.GfpAccountKeyIsNonZero)) &&
				(this.GfpEventMask.Equals(chosen.GfpEventMask)) &&
				(this.MinimumFreeHeap.SequenceEqual(chosen.MinimumFreeHeap)) &&
				(this.MinimumUnusedStack.SequenceEqual(chosen.MinimumUnusedStack)) &&
				(this.TaskId.Equals(chosen.TaskId)) &&
				(this.PercentTimeStreaming.Equals(chosen.PercentTimeStreaming));
		}

		/// <summary>
		/// Returns a hash code for this instance that is suited for hash table algorithms.
		/// </summary>
		public override int GetHashCode()
		{
			// Every field is multiplied by the same factor and XORed together, so the hash does
			// not depend on field order.
			return 
				0 ^
				(this.DateTime.GetHashCode() * 397) ^
				(this.MaxSimultaneousConnections.GetHashCode() * 397) ^
				(this.BondsUpdated.GetHashCode() * 397) ^
				(EnumerableExtensions.GetHashCode<byte>(this.BondedDevicesBitmask) * 397) ^
				(this.PercentConnectionTimePhone.GetHashCode() * 397) ^
				(this.PercentConnectionTimeMobileApp.GetHashCode() * 397) ^
				(this.PercentConnectionTimeOtherHa.GetHashCode() * 397) ^
				(this.NumDisconnects.GetHashCode() * 397) ^
				(this.NumStreamStartsBroadcast.GetHashCode() * 397) ^
				(this.NumStreamStartsNonBroadcast.GetHashCode() * 397) ^
				(this.MinActiveOrders.GetHashCode() * 397) ^
				(this.MaxActiveOrders.GetHashCode() * 397) ^
				(this.PacketErrorRateMaximum.GetHashCode() * 397) ^
				(this.PacketErrorRateAverage.GetHashCode() * 397) ^
				(this.GfpKeyWriteCount.GetHashCode() * 397) ^
				(this.GfpAccountKeyIsNonZero.GetHashCode() * 397) ^
				(this.GfpEventMask.GetHashCode() * 397) ^
				(EnumerableExtensions.GetHashCode<byte>(this.MinimumFreeHeap) * 397) ^
				(EnumerableExtensions.GetHashCode<byte>(this.MinimumUnusedStack) * 397) ^
				(this.TaskId.GetHashCode() * 397) ^
				(this.PercentTimeStreaming.GetHashCode() * 397);
		}

		/// <summary>
		/// Returns a string that represents this instance in a human-readable form.
		/// </summary>
		public override string ToString()
		{
			var stringBuilder = new StringBuilder("AfsReadWirelessPerformanceLogV1PeriodicV2Frame(");

			stringBuilder.Append($"{nameof(this.DateTime)}: {this.DateTime.ToString()}");

			// The two constants are printed after DateTime, matching their position in the header
			// byte, so the text follows the wire order.
			stringBuilder.Append($", {nameof(FormatVersionBle)}: {FormatVersionBle.ToString()}");

			stringBuilder.Append($", {nameof(RecordType)}: {RecordType.ToString()}");
			stringBuilder.Append($", {nameof(this.MaxSimultaneousConnections)}: {this.MaxSimultaneousConnections.ToString()}");

			stringBuilder.Append($", {nameof(this.BondsUpdated)}: {this.BondsUpdated.ToString()}");

			stringBuilder.Append($", {nameof(this.BondedDevicesBitmask)}: [{this.BondedDevicesBitmask.Count}] {this.BondedDevicesBitmask.ToHexString(" ")}");

			stringBuilder.Append($", {nameof(this.PercentConnectionTimePhone)}: {this.PercentConnectionTimePhone.ToString()}");

			stringBuilder.Append($", {nameof(this.PercentConnectionTimeMobileApp)}: {this.PercentConnectionTimeMobileApp.ToString()}");

			stringBuilder.Append($", {nameof(this.PercentConnectionTimeOtherHa)}: {this.PercentConnectionTimeOtherHa.ToString()}");

			stringBuilder.Append($", {nameof(this.NumDisconnects)}: {this.NumDisconnects.ToString()}");

			stringBuilder.Append($", {nameof(this.NumStreamStartsBroadcast)}: {this.NumStreamStartsBroadcast.ToString()}");

			stringBuilder.Append($", {nameof(this.NumStreamStartsNonBroadcast)}: {this.NumStreamStartsNonBroadcast.ToString()}");

			stringBuilder.Append($", {nameof(this.MinActiveOrders)}: {this.MinActiveOrders.ToString()}");

			stringBuilder.Append($", {nameof(this.MaxActiveOrders)}: {this.MaxActiveOrders.ToString()}");

			stringBuilder.Append($", {nameof(this.PacketErrorRateMaximum)}: {this.PacketErrorRateMaximum.ToString()}");

			stringBuilder.Append($", {nameof(this.PacketErrorRateAverage)}: {this.PacketErrorRateAverage.ToString()}");

			stringBuilder.Append($", {nameof(this.GfpKeyWriteCount)}: {this.GfpKeyWriteCount.ToString()}");

			stringBuilder.Append($", {nameof(this.GfpAccountKeyIsNonZero)}: {this.GfpAccountKeyIsNonZero.ToString()}");

			stringBuilder.Append($", {nameof(this.GfpEventMask)}: {this.GfpEventMask.ToString()}");

			stringBuilder.Append($", {nameof(this.MinimumFreeHeap)}: [{this.MinimumFreeHeap.Count}] {this.MinimumFreeHeap.ToHexString(" ")}");

			stringBuilder.Append($", {nameof(this.MinimumUnusedStack)}: [{this.MinimumUnusedStack.Count}] {this.MinimumUnusedStack.ToHexString(" ")}");

			stringBuilder.Append($", {nameof(this.TaskId)}: {this.TaskId.ToString()}");

			stringBuilder.Append($", {nameof(this.PercentTimeStreaming)}: {this.PercentTimeStreaming.ToString()}");
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Returns the raw bytes representing the logical content of the frame. The raw bytes are structured according to the
		/// specification for AFSInformationSSManual (v13.0.0180-3).
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return this._rawBytes;
		}

		/// <summary>
		/// This type is the periodic V2 variant. Only this accessor and AsPeriodicBaseFrame return
		/// the instance; the others return null so callers can branch on the record kind.
		/// </summary>
		public IAfsReadWirelessPerformanceLogV1PeriodicV2Frame AsPeriodicV2Frame()
		{
			return this;
		}

		public IAfsReadWirelessPerformanceLogV1PeriodicFrame? AsPeriodicFrame()
		{
			return null;
		}

		public IAfsReadWirelessPerformanceLogV1StartupFrame? AsStartupFrame()
		{
			return null;
		}

		public IAfsReadWirelessPerformanceLogV1StartupV2Frame? AsStartupV2Frame()
		{
			return null;
		}

		public IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame? AsPeriodicBaseFrame()
		{
			return this;
		}

		public IAfsReadWirelessPerformanceLogV1StartupBaseFrame? AsStartupBaseFrame()
		{
			return null;
		}
		#endregion
	}
}
