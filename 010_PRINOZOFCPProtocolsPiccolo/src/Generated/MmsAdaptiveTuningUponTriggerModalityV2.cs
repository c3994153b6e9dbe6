/*
 * Decodes and encodes an adaptive-tuning-upon-trigger record with exactly the layout, checks and
 * command id of MmsAdaptiveTuningUponTriggerModalityV1, so byte 0 alone cannot tell the two apart.
 * This class differs only in not implementing IMmsBaseModalityV1. FromBytes does the parsing, the
 * constructor stores its fields and the record's own slice of the buffer, and ToBytes goes the
 * other way.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using PRINOZO.Common.Extensions.System;

	/// <summary>
	/// MMS Adaptive Tuning Upon Trigger Version 2 Modality
	/// </summary>
	internal class MmsAdaptiveTuningUponTriggerModalityV2 : IMmsAdaptiveTuningUponTriggerModalityV2
	{
		/// <summary>
		/// This record's bytes only, cut from the input by the constructor; ToString prints them
		/// and GetBytes returns them.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

		/// <summary>
		/// Consumes one record from the front of rawBytes; remainingBytes then starts at byte
		/// length + 3, ready for the next constructor.
		/// </summary>
		public MmsAdaptiveTuningUponTriggerModalityV2(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var modalityData = FromBytes(rawBytes, out remainingBytes);
			// FromBytes must run first, because the record's end is only known from
			// remainingBytes.Offset.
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

			// Five-bit fields are held to 0 to 31; these checks run only after every property has
			// been assigned.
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

		/// <summary>
		/// The fixed part is 15 bytes: the id, two length bytes, two flag bytes, then 4 + 4 + 2
		/// bytes of counters, all big-endian.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
		{
			var data = new List<byte>();

			data.AddRange(((int)CmdId).ToBigEndianBytes(1));

			// With no frame bytes the length is 12 and the record is 15 bytes long; 65524 or more
			// frame bytes would wrap the ushort.
			UInt16 length = (ushort)(12 + frameBytes.Count);
			data.AddRange(length.ToBigEndianBytes(2));

			{
				byte value = 0x00;
				if (lastAvailableRecord) value |= (byte)0x01;
				if (recordToFollow) value |= (byte)0x02;
				if (interrupted) value |= (byte)0x04;
				value |= (byte)((byte)requestId << 3);
				data.Add(value);
			}
			{
				byte value = 0x00;
				if (firstFrameAfterPowerup) value |= (byte)0x01;
				if (dataVolatile) value |= (byte)0x02;
				// BootCount is shifted into bits 2 to 6; a value above 31 reaches bit 7 or beyond,
				// which FromBytes masks away.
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
			// Three bytes are the minimum because the command id and both length bytes are always
			// read.
			if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for MmsAdaptiveTuningUponTriggerModalityV2");
			if (bytes.Array[bytes.Offset] != (int)CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

			// Example: bytes 0x01 and 0x2A at offsets 1 and 2 give length 0x012A = 298, so the
			// input must hold at least 301 bytes.
			ushort length = ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 1);
			if (length > 12 && length + 3 > bytes.Count) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field specifies for MmsAdaptiveTuningUponTriggerModalityV2");

			bool lastAvailableRecord = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) != 0);
			bool recordToFollow = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x02) != 0);
			bool interrupted = (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x04) != 0);
			// Example: byte 3 = 0xFF gives all three flags true and RequestId 0xF8 >> 3 = 31, the
			// largest that fits.
			byte requestId = (byte)(bytes.Count < 4 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 3] & 0xF8) >> 3));
			bool firstFrameAfterPowerup = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x01) != 0);
			bool dataVolatile = (bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 0x02) != 0);

			// Bit 7 of byte 4 is masked off by 0x7C; for example, 0x85 gives
			// FirstFrameAfterPowerup true, DataVolatile false and BootCount 1.
			byte bootCount = (byte)(bytes.Count < 5 ? 0x00 : ((byte)(bytes.Array[bytes.Offset + 4] & 0x7C) >> 2));
			// The sequence number is bytes 5 to 8, the timestamp 9 to 12 and the frame count 13 to
			// 14, each read only if the input reaches that far.
			uint sequenceNumber = (uint)(bytes.Count < 9 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 5));
			uint timestamp = (uint)(bytes.Count < 13 ? 0x00000000 : ((IReadOnlyList<byte>)bytes).GetUInt32(isBigEndian: true, byteIndex: 9));
			ushort numberOfValidFrames = (ushort)(bytes.Count < 15 ? 0x0000 : ((IReadOnlyList<byte>)bytes).GetUInt16(isBigEndian: true, byteIndex: 13));
			if (length > 12 && bytes.Count < length + 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsAdaptiveTuningUponTriggerModalityV2 specifies");
			// FrameBytes refers into the input array without copying; a length of 12 or below
			// yields the shared empty array.
			var frameBytes = (length - 12 <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + 15, length - 12));
			// Any bytes past this record's length + 3 are handed back untouched for the caller to
			// parse next.
			remainingBytes = (bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray);
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, (bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes));
		}

		public override string ToString() => this.ToString(true);
		/// <summary>
		/// With includeFrames false the frame list is left out, but the raw slice is always
		/// appended, so the frame data still shows there in hex.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			StringBuilder builder = new StringBuilder("MmsAdaptiveTuningUponTriggerModalityV2(");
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
		/// Gives back the exact bytes this record was parsed from.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;
	}
}
