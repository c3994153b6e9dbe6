/*
 * Reads and builds a message with command byte 0. It has the same 3-byte header, two status bytes
 * and fixed fields as the 210 and 211 messages, but no frame payload. The constructor runs
 * FromBytes, keeps only this message's window of the caller's array for GetBytes and ToString, and
 * copies the decoded tuple into read-only properties before range-checking them. ToBytes writes
 * the same fifteen-byte layout from separate values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class MmsBaseModalityV1 : IMmsBaseModalityV1
	{
		/// <summary>
		/// This is a view on the caller's array, not a copy, limited to this message.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;		// Actual bytes received
		
		#region Constructors
		/// <summary>
		/// Decodes the message at the start of rawBytes and returns the bytes after it through
		/// remainingBytes for the next decode.
		/// </summary>
		public MmsBaseModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// The span kept is remainingBytes.Offset - rawBytes.Offset, which relies on
			// remainingBytes lying later in the same array. With nothing left over, all of
			// rawBytes is kept.
			var values = FromBytes(rawBytes, out remainingBytes);
			// Store complete data bytes excluding any remaining bytes
			_rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);
			
			// Set values
			Length = values.Item1;
			LastAvailableRecord = values.Item2;
			RecordToFollow = values.Item3;
			Interrupted = values.Item4;
			RequestId = values.Item5;
			FirstFrameAfterPowerup = values.Item6;
			DataVolatile = values.Item7;
			// The eleven-element tuple puts BootCount through NumberOfValidFrames in Rest, so
			// changing the tuple order in FromBytes moves these positions.
			BootCount = values.Rest.Item1;
			SequenceNumber = values.Rest.Item2;
			Timestamp = values.Rest.Item3;
			NumberOfValidFrames = values.Rest.Item4;
			
			// RequestId is a byte shifted right by 3, so it is at most 31. BootCount's 0 to 31
			// limit, with the shift of 2 used by ToBytes, keeps it in bits 2 to 6.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, "SequenceNumber", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, "Timestamp", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, "NumberOfValidFrames", 0, UInt16.MaxValue);
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// This is read from the wire rather than fixed at 12, and it decides where the remainder
		/// starts.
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
		#endregion Properties

		#region Serialisation
		/// <summary>
		/// It is get-only with no initializer, so it stays at the default ModalityIdentifiers
		/// value; ToString prints it.
		/// </summary>
		public static ModalityIdentifiers Identifier { get; }
		
		/// <summary>
		/// The result is 15 bytes: command byte 0, Length 12, two packed status bytes, then
		/// big-endian sequence number, timestamp and frame count.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted,
		                                          byte requestId, bool firstFrameAfterPowerup,
		                                          bool dataVolatile, byte bootCount, uint sequenceNumber,
		                                          uint timestamp, ushort numberOfValidFrames)
		{
			var data = new List<byte>();
			
			// cmdId
			var cmdId = 0U;
			cmdId |= 0U; // SUB-CLASS FROM: CmdId
			data.AddRange(cmdId.ToBigEndianBytes(1));
			
			// length
			var length = (ushort)12;
			// 12 covers the two status bytes plus the 4, 4 and 2 bytes of fixed fields.
			data.AddRange(length.ToBigEndianBytes(2));
			
			// ModalityStatus1LastAvailableRecord
			var modalityStatus1LastAvailableRecord = 0;
			if (lastAvailableRecord)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.LastAvailableRecord;
			if (recordToFollow)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.RecordToFollow;
			if (interrupted)
				modalityStatus1LastAvailableRecord |= (int)ModalityStatus1LastAvailableRecord.Interrupted;
			
			// For example, requestId 2 with no flags gives 2 << 3 = 0x10; the byte cast drops bits
			// above 7.
			modalityStatus1LastAvailableRecord |= requestId << 3;
			data.Add((byte)modalityStatus1LastAvailableRecord);
			
			// ModalityStatus1Interrupted
			var modalityStatus1Interrupted = 0;
			if (firstFrameAfterPowerup)
				modalityStatus1Interrupted |= (int)ModalityStatus1Interrupted.FirstFrameAfterPowerup;
			if (dataVolatile)
				modalityStatus1Interrupted |= (int)ModalityStatus1Interrupted.DataVolatile;
			
			// For example, bootCount 4 with no flags gives 0x10.
			modalityStatus1Interrupted |= bootCount << 2;
			data.Add((byte)modalityStatus1Interrupted);
			
			// sequenceNumber
			data.AddRange(sequenceNumber.ToBigEndianBytes(4));
			
			// timestamp
			data.AddRange(timestamp.ToBigEndianBytes(4));
			
			// numberOfValidFrames
			data.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
			
			// Command fragmentation
			if (data.Count < 3)
				data.AddRange(new byte[3 - data.Count]);
			
			return data;
		}

		/// <summary>
		/// Requires 3 bytes and a first byte of 0, and reads missing later fields as false or zero.
		/// Length is never compared with the buffer size, so a large Length just yields an empty
		/// remainder. A Length above 12 makes the bytes from offset 15 to Length + 2 part of this
		/// message without decoding them.
		/// </summary>
		public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, UInt32 SequenceNumber, UInt32 Timestamp, UInt16 NumberOfValidFrames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Validate minimum
			if (bytes.Count < 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains less than the minimum number of bytes for MmsBaseModalityV1");
			
			// Validate identifier
			if (bytes.Array[bytes.Offset] != 0)
				throw new PiccoloProtocolCommandException(@"Unexpected identifier value");
			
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
			
			
			// Strip bytes which were successfully handled to return only the remaining bytes or a empty segment if none
			remainingBytes = bytes.Count <= length + 3 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(length + 3);
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames);
		}

		public override string ToString()
		{
			// Lists Identifier and each decoded field, then the stored message bytes as
			// space-separated hex.
			var sb = new StringBuilder("MmsBaseModalityV1(");
			sb.Append($"Identifier: {Identifier}");
			sb.Append($", Length: {Length}");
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
			sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Returns the stored window itself, covering exactly this message.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
		#endregion Serialisation
	}
}
