/*
 * Parses and builds one adaptive-tuning-upon-trigger record. The record is a command id byte, a
 * big-endian two-byte length, two packed flag bytes, a sequence number, a timestamp, a valid-frame
 * count and trailing frame bytes. The constructor runs FromBytes to split one record off the front
 * of a buffer, keeps that record's slice for GetBytes and ToString, and returns what follows so
 * records can be read in turn. ToBytes writes the same layout from field values.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.Extensions.System;

	/// <summary>
	/// MMS Adaptive Tuning Upon Trigger Version 1 Modality
	/// </summary>
	internal class MmsAdaptiveTuningUponTriggerModalityV1 : IMmsAdaptiveTuningUponTriggerModalityV1, IMmsBaseModalityV1
	{
		/// <summary>
		/// Slice of the caller's array holding just this record; it is not copied, so later changes
		/// to that array show through here.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		public MmsAdaptiveTuningUponTriggerModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var modalityData = FromBytes(rawBytes, out remainingBytes);
			// When bytes follow the record, the slice ends where they begin: input at offset 0
			// with the remainder at offset 19 keeps 19 bytes. Otherwise the whole input is kept.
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

			// RequestId and BootCount come from five-bit fields, so they are held to 0 to 31; the
			// other three bounds cover their types' full range.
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

			data.AddRange(((int)CmdId).ToBigEndianBytes(1));

			// Length counts the bytes after the three-byte header: 12 fixed bytes plus the frames,
			// so 4 frame bytes give 16 and a 19-byte record.
			UInt16 length = (ushort)(12 + frameBytes.Count);
			data.AddRange(length.ToBigEndianBytes(2));

			{
				byte value = 0x00;
				if (lastAvailableRecord) value |= (byte)0x01;
				if (recordToFollow) value |= (byte)0x02;
				if (interrupted) value |= (byte)0x04;
				// RequestId fills bits 3 to 7 above the three flags, so only its low five bits
				// survive the cast to byte.
				value |= (byte)((byte)requestId << 3);
				data.Add(value);
			}
			{
				byte value = 0x00;
				if (firstFrameAfterPowerup) value |= (byte)0x01;
				if (dataVolatile) value |= (byte)0x02;
				value |= (byte)((byte)bootCount << 2);
				data.Add(value);
			}
			data.AddRange(sequenceNumber.ToBigEndianBytes(4));
			data.AddRange(timestamp.ToBigEndianBytes(4));
			data.AddRange(numberOfValidFrames.ToBigEndianBytes(2));

			data.AddRange(frameBytes);

			if (data.Count < 3) data.AddRange(new byte[3 - data.Count]);

			return data;
		}

		/// <summary>
		/// Reads fields at fixed offsets from the segment start; a field lying past the end reads
		/// as zero or false instead of throwing. That can only happen when length is 12 or less,
		/// since a larger length forces the full fixed part to be present.
		/// </summary>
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
			if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningUponTriggerModalityV1");
			// Only byte 0 is compared, so any record kind with this command id passes this check.
			if (bytes.Array[bytes.Offset] != (int)CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

			ushort length = ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 1);
			if (length > 12 && length + 3 > bytes.Count) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field specifies for MmsAdaptiveTuningUponTriggerModalityV1");

			bool lastAvailableRecord = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0);
			bool recordToFollow = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x02) != 0);
			bool interrupted = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x04) != 0);
			// Example: byte 3 = 0x2D sets LastAvailableRecord and Interrupted, leaves
			// RecordToFollow clear, and gives RequestId (0x2D & 0xF8) >> 3 = 5.
			byte requestId = (byte)(bytes.Count < 4 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3));
			bool firstFrameAfterPowerup = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0);
			bool dataVolatile = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x02) != 0);

			// Example: byte 4 = 0x0E gives DataVolatile true, FirstFrameAfterPowerup false and
			// BootCount (0x0E & 0x7C) >> 2 = 3.
			byte bootCount = (byte)(bytes.Count < 5 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2));
			uint sequenceNumber = (uint)(bytes.Count < 9 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 5));
			uint timestamp = (uint)(bytes.Count < 13 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 9));
			ushort numberOfValidFrames = (ushort)(bytes.Count < 15 ? 0x0000 : ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 13));
			if (length > 12 && bytes.Count < length + 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsAdaptiveTuningUponTriggerModalityV1 specifies");
			// Frames start at offset 15 and run length - 12 bytes over the same array, so length
			// 16 selects bytes 15 to 18.
			var frameBytes = (length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12));
			// The next record starts at length + 3, this record's full size; with nothing left the
			// shared empty array is returned.
			remainingBytes = (bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray);
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
		}

		public override string ToString() => this.ToString(true);
		/// <summary>
		/// Lists every decoded field, each frame byte as 0xNN when includeFrames is true, then this
		/// record's raw slice with its count.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			StringBuilder builder = new StringBuilder("MmsAdaptiveTuningUponTriggerModalityV1(");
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

		public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.AdaptiveTuningUponTrigger;
		/// <summary>
		/// Returns only this record's slice, never the bytes that followed it in the input.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
