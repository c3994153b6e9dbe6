/*
 * Handles one adjustments-long-period record. FromBytes checks the command id byte and length,
 * then unpacks the flags, request id, boot count, sequence number, timestamp, frame count and
 * frame bytes from fixed big-endian offsets, and reports the bytes after the record. The
 * constructor copies those fields into read-only properties and keeps the record's slice of the
 * buffer, which GetBytes returns and ToString prints. ToBytes is the inverse, building a new byte
 * list from field values.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.Extensions.System;

	/// <summary>
	/// MMS Adjustments (long period) Version 1 Modality
	/// </summary>
	internal class MmsAdjustmentsLongPeriodModalityV1 : IMmsAdjustmentsLongPeriodModalityV1, IMmsBaseModalityV1
	{
		/// <summary>
		/// Only this record's span of the input array; trailing records are excluded, so GetBytes
		/// yields a single record.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Fields are assigned before the bounds checks, so any failing check comes after all
		/// parsing is done.
		/// </summary>
		public MmsAdjustmentsLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var modalityData = FromBytes(rawBytes, out remainingBytes);
			// Example: rawBytes at offset 10 with the remainder at offset 25 gives a 15-byte
			// slice, a record with no frames.
			_rawBytes = (remainingBytes.Count > 0
				? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
				: rawBytes);

			this.Length = modalityData.length;
			this.LastAvailableRecord = modalityData.lastAvailableRecord;
			this.RecordToFollow = modalityData.recordToFollow;
			this.Interrupted = modalityData.interrupted;
			this.RequestId = modalityData.requestId;
			this.FirstFrameAfterPowerup = modalityData.firstFrameAfterPowerup;
			this.DataVolatile = modalityData.dataVolatile;
			this.BootCount = modalityData.rest.bootCount;
			this.SequenceNumber = modalityData.rest.sequenceNumber;
			this.Timestamp = modalityData.rest.timestamp;
			this.NumberOfValidFrames = modalityData.rest.numberOfValidFrames;
			this.FrameBytes = modalityData.rest.frameBytes;

			// RequestId and BootCount are five-bit fields decoded with masks; the remaining checks
			// span their full type range.
			this.RequestId.ThrowIfOutOfBounds(nameof(this.RequestId), (byte)0x00, (byte)0x1F);
			this.BootCount.ThrowIfOutOfBounds(nameof(this.BootCount), (byte)0x00, (byte)0x1F);
			this.SequenceNumber.ThrowIfOutOfBounds(nameof(this.SequenceNumber), (uint)0x00000000, (uint)0xFFFFFFFF);
			this.Timestamp.ThrowIfOutOfBounds(nameof(this.Timestamp), (uint)0x00000000, (uint)0xFFFFFFFF);
			this.NumberOfValidFrames.ThrowIfOutOfBounds(nameof(this.NumberOfValidFrames), (ushort)0x0000, (ushort)0xFFFF);
		}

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
		public IReadOnlyList<byte> FrameBytes { get; }

		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
		{
			var data = new List<byte>();

			// The command id goes first as one byte, so it matches CmdId when FromBytes reads it
			// back.
			data.AddRange(((int)CmdId).ToBigEndianBytes(1));

			// Example: 20 frame bytes give length 32 and a 35-byte record.
			UInt16 length = (ushort)(12 + frameBytes.Count);
			data.AddRange(length.ToBigEndianBytes(2));

			{
				byte value = 0x00;
				// Byte 3 holds the last-available-record flag in bit 0, record-to-follow in bit 1,
				// interrupted in bit 2 and the request id in bits 3 to 7.
				if (lastAvailableRecord) value |= (byte)0x01;
				if (recordToFollow) value |= (byte)0x02;
				if (interrupted) value |= (byte)0x04;
				value |= (byte)((byte)requestId << 3);
				data.Add(value);
			}
			{
				byte value = 0x00;
				// Byte 4 holds the first-frame-after-power-up flag in bit 0, data-volatile in bit
				// 1 and the boot count in bits 2 to 6.
				if (firstFrameAfterPowerup) value |= (byte)0x01;
				if (dataVolatile) value |= (byte)0x02;
				value |= (byte)((byte)bootCount << 2);
				data.Add(value);
			}
			data.AddRange(sequenceNumber.ToBigEndianBytes(4));
			data.AddRange(timestamp.ToBigEndianBytes(4));
			data.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

			// Frames follow the 15 fixed bytes unchanged and in order.
			data.AddRange(frameBytes);

			if (data.Count < 3) data.AddRange(new byte[3 - data.Count]);

			return data;
		}

		public static (ushort length,
				bool lastAvailableRecord,
				bool recordToFollow,
				bool interrupted,
				byte requestId,
				bool firstFrameAfterPowerup,
				bool dataVolatile,
				(byte bootCount,
				uint sequenceNumber,
				uint timestamp,
				ushort numberOfValidFrames,
				IReadOnlyList<byte> frameBytes) rest) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Fewer than 3 bytes throws before anything is read, and a wrong first byte throws
			// PiccoloProtocolCommandException.
			if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdjustmentsLongPeriodModalityV1");
			if (bytes.Array[bytes.Offset] != (int)CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

			ushort length = ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 1);
			// Example: length 40 needs 43 bytes, so a 30-byte input throws here.
			if (length > 12 && length + 3 > bytes.Count) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field specifies for MmsAdjustmentsLongPeriodModalityV1");

			bool lastAvailableRecord = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0);
			bool recordToFollow = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x02) != 0);
			bool interrupted = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x04) != 0);
			// Example: byte 3 = 0x12 gives RecordToFollow true, the other flags false, and
			// RequestId (0x12 & 0xF8) >> 3 = 2.
			byte requestId = (byte)(bytes.Count < 4 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3));
			bool firstFrameAfterPowerup = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0);
			bool dataVolatile = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x02) != 0);

			// Example: byte 4 = 0x7D gives FirstFrameAfterPowerup true, DataVolatile false and
			// BootCount (0x7D & 0x7C) >> 2 = 31.
			byte bootCount = (byte)(bytes.Count < 5 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2));
			// With a length of 12 or less and a short input, counters past the end stay 0 rather
			// than throwing.
			uint sequenceNumber = (uint)(bytes.Count < 9 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 5));
			uint timestamp = (uint)(bytes.Count < 13 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 9));
			ushort numberOfValidFrames = (ushort)(bytes.Count < 15 ? 0x0000 : ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 13));
			if (length > 12 && bytes.Count < length + 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsAdjustmentsLongPeriodModalityV1 specifies");
			// Takes length - 12 frame bytes from offset 15; for example, length 14 gives two bytes
			// at offsets 15 and 16.
			var frameBytes = (length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12));
			// Example: 50 input bytes with length 32 leave 15 bytes starting at index 35.
			remainingBytes = (bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray);
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
		}

		public override string ToString() => this.ToString(true);
		/// <summary>
		/// Builds a one-line description of all decoded fields, optional frame bytes in hex, and
		/// the raw slice with its byte count.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			StringBuilder builder = new StringBuilder("MmsAdjustmentsLongPeriodModalityV1(");
			builder.Append($"Length: {Length}");
			builder.Append($", LastAvailableRecord: {LastAvailableRecord}");
			builder.Append($", RecordToFollow: {RecordToFollow}");
			builder.Append($", Interrupted: {Interrupted}");
			builder.Append($", RequestId: {RequestId}");
			builder.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
			builder.Append($", DataVolatile: {DataVolatile}");
			builder.Append($", BootCount: {BootCount}");
			builder.Append($", SequenceNumber: {SequenceNumber}");
			builder.Append($", Timestamp: {Timestamp}");
			builder.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
			if (includeFrames) {
				builder.Append($", FrameBytes: {FrameBytes.Count}");
				for (int i = 0; i < FrameBytes.Count; ++i) builder.Append(" 0x" + FrameBytes[i].ToString("X2"));
			}
			builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			builder.Append(")");
			return builder.ToString();
		}

		public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdjustmentsLongPeriod;
		/// <summary>
		/// Returns this record's own slice, which the constructor trimmed to end where the next
		/// record starts.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
