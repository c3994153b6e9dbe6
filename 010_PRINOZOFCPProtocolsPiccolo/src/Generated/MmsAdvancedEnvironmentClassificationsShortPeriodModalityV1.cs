/*
 * Reads and builds one message with command byte 210. The message has a 3-byte header (that byte
 * and a big-endian length), two status bytes of packed flags and small counters, a 4-byte sequence
 * number, a 4-byte timestamp, a 2-byte frame count and Length - 12 bytes of frame payload. The
 * constructor runs FromBytes on a buffer that may hold further messages and keeps only this
 * message's window for GetBytes and ToString. It then copies the decoded tuple into read-only
 * properties and range-checks them. ToBytes writes the same layout from separate values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class MmsAdvancedEnvironmentClassificationsShortPeriodModalityV1
		: IMmsAdvancedEnvironmentClassificationsShortPeriodModalityV1, IMmsBaseModalityV1
	{
		/// <summary>
		/// This is a view on the caller's array covering only this message, so later writes to that
		/// array show up in GetBytes and ToString.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;		// Actual bytes received
		
		#region Constructors
		/// <summary>
		/// Decodes the message at the start of rawBytes and returns what follows it through
		/// remainingBytes, so a caller can build the next message from that. Errors from FromBytes
		/// propagate out of the constructor.
		/// </summary>
		public MmsAdvancedEnvironmentClassificationsShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// The message span is remainingBytes.Offset - rawBytes.Offset, so remainingBytes must
			// be a later window of the same array. For example, 20 bytes at offset 0 with Length
			// 12 leave a remainder at offset 15, so 15 bytes are kept.
			var values = FromBytes(rawBytes, out remainingBytes);
			// Store complete data bytes excluding any remaining bytes
			_rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);
			
			// Set values
			Length = values.Item1;
			// A twelve-element tuple nests elements eight onward in Rest, so Rest.Item1 to
			// Rest.Item5 are BootCount through FrameBytes; reordering the tuple in FromBytes
			// shifts these positions.
			LastAvailableRecord = values.Item2;
			RecordToFollow = values.Item3;
			Interrupted = values.Item4;
			RequestId = values.Item5;
			FirstFrameAfterPowerup = values.Item6;
			DataVolatile = values.Item7;
			BootCount = values.Rest.Item1;
			SequenceNumber = values.Rest.Item2;
			Timestamp = values.Rest.Item3;
			NumberOfValidFrames = values.Rest.Item4;
			FrameBytes = values.Rest.Item5;
			
			// FromBytes shifts RequestId right by 3 from a byte, so it cannot exceed 31. BootCount
			// is shifted by only 2, and this 0 to 31 limit keeps it within bits 2 to 6.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, "SequenceNumber", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, "Timestamp", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, "NumberOfValidFrames", 0, UInt16.MaxValue);
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// This is the count of bytes after the 3-byte header as read from the wire, so the whole
		/// message is Length + 3 bytes.
		/// </summary>
		public ushort Length { get; }
		public bool LastAvailableRecord { get; }
		public bool RecordToFollow { get; }
		public bool Interrupted { get; }
		public byte RequestId { get; }
		public bool FirstFrameAfterPowerup { get; }
		public bool DataVolatile { get; }
		public byte BootCount { get; }
		public uint SequenceNumber { get; }
		public uint Timestamp { get; }
		public ushort NumberOfValidFrames { get; }
		/// <summary>
		/// This is a window on the caller's array from offset 15, or the shared empty array when
		/// Length is 12 or less.
		/// </summary>
		public IReadOnlyList<byte> FrameBytes { get; }
		#endregion Properties

		#region Serialisation
		/// <summary>
		/// Length is computed from frameBytes.Count, while numberOfValidFrames is written as given
		/// and need not match the payload. For example, an empty payload gives Length 12 and a
		/// 15-byte result.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted,
		                                          byte requestId, bool firstFrameAfterPowerup,
		                                          bool dataVolatile, byte bootCount, uint sequenceNumber,
		                                          uint timestamp, ushort numberOfValidFrames,
		                                          IReadOnlyList<byte> frameBytes)
		{
			var data = new List<byte>();
			
			// cmdId
			data.AddRange(210.ToBigEndianBytes(1));
			
			// length
			var length = (ushort)(12 + frameBytes.Count);
			// 12 covers the two status bytes plus the 4, 4 and 2 bytes of fixed fields; the ushort
			// cast wraps above 65523 frame bytes.
			data.AddRange(length.ToBigEndianBytes(2));
			
			// ModalityStatus1LastAvailableRecord
			var modalityStatus1LastAvailableRecord = 0;
			if (lastAvailableRecord)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.LastAvailableRecord;
			if (recordToFollow)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.RecordToFollow;
			if (interrupted)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.Interrupted;
			
			// requestId goes into bits 3 and up, and the byte cast drops anything above bit 7. For
			// example, requestId 31 with no flags gives 0xF8.
			modalityStatus1LastAvailableRecord |= requestId << 3;
			data.Add((byte)modalityStatus1LastAvailableRecord);
			
			// ModalityStatus1Interrupted
			var modalityStatus1Interrupted = 0;
			if (firstFrameAfterPowerup)
				modalityStatus1Interrupted |= (int)ModalityStatus1Interrupted.FirstFrameAfterPowerup;
			if (dataVolatile)
				modalityStatus1Interrupted |= (int)ModalityStatus1Interrupted.DataVolatile;
			
			// bootCount goes into bits 2 and up, so bootCount 1 with no flags gives 0x04.
			modalityStatus1Interrupted |= bootCount << 2;
			data.Add((byte)modalityStatus1Interrupted);
			
			// sequenceNumber
			data.AddRange(sequenceNumber.ToBigEndianBytes(4));
			
			// timestamp
			data.AddRange(timestamp.ToBigEndianBytes(4));
			
			// numberOfValidFrames
			data.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
			
			// frameBytes
			data.AddRange(frameBytes);
			
			// Command fragmentation
			if (data.Count < 3)
				data.AddRange(new byte[3 - data.Count]);
			
			return data;
		}

		/// <summary>
		/// Reads at bytes.Offset plus fixed positions without copying. It throws on fewer than 3
		/// bytes, on a first byte other than 210, or when Length exceeds 12 and fewer than Length +
		/// 3 bytes are present. A fixed field that lies past the end of bytes reads as false or
		/// zero instead.
		/// </summary>
		public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, UInt32 SequenceNumber, UInt32 Timestamp, UInt16 NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Validate minimum
			if (bytes.Count < 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains less than the minimum number of bytes for MmsAdvancedEnvironmentClassificationsShortPeriodModalityV1");
			
			// Validate cmdId
			if (bytes.Array[bytes.Offset] != 210)
				throw new PiccoloProtocolCommandException(@"Unexpected cmdId value");
			
			// length
			var length = bytes.GetUInt16(1, true);
			
			// ModalityStatus1LastAvailableRecord : lastAvailableRecord
			var lastAvailableRecord =
				bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (int)ModalityStatus1LastAvailableRecord.LastAvailableRecord) != 0;
			
			// ModalityStatus1LastAvailableRecord : recordToFollow
			var recordToFollow =
				bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (int)ModalityStatus1LastAvailableRecord.RecordToFollow) != 0;
			
			// ModalityStatus1LastAvailableRecord : interrupted
			var interrupted =
				bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (int)ModalityStatus1LastAvailableRecord.Interrupted) != 0;
			
			// ModalityStatus1LastAvailableRecord : requestId
			var requestId = bytes.Count < 4
				                ? (byte)0
				                : (byte)((bytes.Array[bytes.Offset + 3] & (int)ModalityStatus1LastAvailableRecord.RequestId) >> 3);
			
			// ModalityStatus1Interrupted : firstFrameAfterPowerup
			var firstFrameAfterPowerup =
				bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (int)ModalityStatus1Interrupted.FirstFrameAfterPowerup) != 0;
			
			// ModalityStatus1Interrupted : dataVolatile
			var dataVolatile = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & (int)ModalityStatus1Interrupted.DataVolatile) != 0;
			
			// ModalityStatus1Interrupted : bootCount
			var bootCount = bytes.Count < 5
				                ? (byte)0
				                : (byte)((bytes.Array[bytes.Offset + 4] & (int)ModalityStatus1Interrupted.BootCount) >> 2);
			
			// sequenceNumber
			var sequenceNumber = bytes.Count < 9 ? (UInt32)0 : bytes.GetUInt32(5, true);
			
			// timestamp
			var timestamp = bytes.Count < 13 ? (UInt32)0 : bytes.GetUInt32(9, true);
			
			// numberOfValidFrames
			var numberOfValidFrames = bytes.Count < 15 ? (UInt16)0 : bytes.GetUInt16(13, true);
			
			// frameBytes
			if (length - 12 > 0 && bytes.Count < length + 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains fewer bytes than the length field specifies for MmsAdvancedEnvironmentClassificationsShortPeriodModalityV1");
			// For example, Length 20 yields 8 payload bytes at offsets 15 to 22. When Length is 12
			// or less there is no payload and the size check above is skipped.
			var frameBytes = length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12);
			
			
			// Strip bytes which were successfully handled to return only the remaining bytes or a empty segment if none
			remainingBytes = bytes.Count <= length + 3 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(length + 3);
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
		}

		public override string ToString()
		{
			return this.ToString(true);
		}

		/// <summary>
		/// Appends the payload count and each byte as 0x-prefixed hex only when includeFrames is
		/// set, while ResponseBytes always shows the whole stored message.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			var sb = new StringBuilder("MmsAdvancedEnvironmentClassificationsShortPeriodModalityV1(");
			sb.Append($"Length: {Length}");
			sb.Append($", LastAvailableRecord: {LastAvailableRecord}");
			sb.Append($", RecordToFollow: {RecordToFollow}");
			sb.Append($", Interrupted: {Interrupted}");
			sb.Append($", RequestId: {RequestId}");
			sb.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
			sb.Append($", DataVolatile: {DataVolatile}");
			sb.Append($", BootCount: {BootCount}");
			sb.Append($", SequenceNumber: {SequenceNumber}");
			sb.Append($", Timestamp: {Timestamp}");
			sb.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
			if (includeFrames)
			{
				sb.Append($", FrameBytes: {FrameBytes.Count}");
				for (var i = 0; i < FrameBytes.Count; ++i)
					sb.Append(" 0x" + FrameBytes[i].ToString("X2"));
			}
			sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Returns the stored window itself, which covers exactly this message, header included.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
		#endregion Serialisation
		
		/// <summary>
		/// Ties the class to its ModalityIdentifiers entry, while FromBytes and ToBytes use the
		/// literal 210.
		/// </summary>
		public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdvancedEnvironmentClassificationsShortPeriod;
	}
}
