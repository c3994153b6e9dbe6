/*
 * Parses and builds one own-voice-detection short-period record. The record has a 3-byte header
 * (command id 0xF1 and a big-endian body length), then a 12-byte fixed part and a run of raw frame
 * bytes. The constructor runs FromBytes, keeps the consumed slice of the input and copies each
 * parsed value into a read-only property. ToBytes writes the same layout from separate values.
 * Input left after the record comes back through remainingBytes, so several records can be read
 * from one buffer in turn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;
using static PRINOZO.FCP.Protocols.ArraySegmentExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal partial class MmsOwnVoiceDetectionShortPeriodModalityV1
	{
		public MmsOwnVoiceDetectionShortPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var values = FromBytes(rawBytes, out remainingBytes);
			// When more data follows, only the span from the input start to where remainingBytes
			// begins (header plus body) is kept; otherwise the whole input segment is kept. The
			// slice is not copied and still points into the caller's array.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			Length = values.Length;
			LastAvailableRecord = values.LastAvailableRecord;
			RecordToFollow = values.RecordToFollow;
			Interrupted = values.Interrupted;
			RequestId = values.RequestId;
			FirstFrameAfterPowerup = values.FirstFrameAfterPowerup;
			DataVolatile = values.DataVolatile;
			BootCount = values.BootCount;
			SequenceNumber = values.SequenceNumber;
			Timestamp = values.Timestamp;
			NumberOfValidFrames = values.NumberOfValidFrames;
			FrameBytes = values.FrameBytes;
			// RequestId is decoded from the top five bits of body byte 0, and BootCount from mask
			// 0x7C shifted right by two, so 0..31 is each one's full decoded range; the later
			// bounds span every value of their types.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", (byte)0, (byte)31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", (byte)0, (byte)31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, "SequenceNumber", 0u, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, "Timestamp", 0u, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, "NumberOfValidFrames", (ushort)0, (ushort)65535);
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsOwnVoiceDetectionShortPeriodModalityV1 : IMmsOwnVoiceDetectionShortPeriodModalityV1, IMmsBaseModalityV1
	{
		private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Body length as read from the wire, counting only bytes after the 3-byte header: 12 for
        /// the fixed part plus the frame bytes.
        /// </summary>
        public ushort Length { get; }
        public bool LastAvailableRecord { get; }
        public bool RecordToFollow { get; }
        public bool Interrupted { get; }
        public byte RequestId { get; }
        /// <summary>true if this is the first frame sent after powerup</summary>
        public bool FirstFrameAfterPowerup { get; }
        public bool DataVolatile { get; }
        public byte BootCount { get; }
        public uint SequenceNumber { get; }
        public uint Timestamp { get; }
        public ushort NumberOfValidFrames { get; }
        /// <summary>
        /// The length-12 body bytes after the fixed part, as a segment over the input array; empty
        /// when length is 12 or less.
        /// </summary>
        public IReadOnlyList<byte> FrameBytes { get; }
	}

	// ReSharper disable once PartialTypeWithSinglePart
	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantEmptyObjectOrCollectionInitializer")]
	internal partial class MmsOwnVoiceDetectionShortPeriodModalityV1
	{
		/// <summary>
		/// Encodes header and body in wire order into a new list. Example: with 4 frame bytes the
		/// length field is 16, written as 0x00 0x10, and the result holds 3+12+4 = 19 bytes.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes)
		{
			var result = new List<byte>();
			result.AddRange(0xF1.ToBigEndianBytes(1));
			var length = (ushort)(12+frameBytes.Count);
			result.AddRange(length.ToBigEndianBytes(2));
			var xb = default(byte);
			if (lastAvailableRecord) xb |= 0x01;
			if (recordToFollow) xb |= 0x02;
			if (interrupted) xb |= 0x04;
			// RequestId fills bits 3..7 above the three flags; requestId 5 with
			// lastAvailableRecord and recordToFollow set gives 0x28|0x03 = 0x2B.
			xb |= (byte)(requestId << 3);
			result.Add(xb);
			xb = default(byte);
			if (firstFrameAfterPowerup) xb |= 0x01;
			if (dataVolatile) xb |= 0x02;
			// BootCount sits above the two flags; bootCount 5 with firstFrameAfterPowerup set
			// gives 0x14|0x01 = 0x15.
			xb |= (byte)(bootCount << 2);
			result.Add(xb);
			result.AddRange(sequenceNumber.ToBigEndianBytes(4));
			result.AddRange(timestamp.ToBigEndianBytes(4));
			result.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
			result.AddRange(frameBytes);
            while (result.Count < 3) result.AddRange(new byte[] {0x00});
			return result;
		}

		/// <summary>
		/// Only the 3-byte header is required. Each later field is false or zero when the segment
		/// ends before it, so a short body yields defaults instead of an exception.
		/// </summary>
		public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
			if (bytes.Count < 3) throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for MmsOwnVoiceDetectionShortPeriodModalityV1");
			if (bytes.Array[bytes.Offset] != 0xF1) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			var length = bytes.GetUInt16(1, isBigEndian: true);
			// The size check against the length field runs only when the body announces frame
			// bytes (length above 12).
			if (length > 12 && bytes.Count < 3+length) throw new ArgumentOutOfRangeException("bytes", "Data contains fewer bytes than the length field of MmsOwnVoiceDetectionShortPeriodModalityV1");
            var lastAvailableRecord = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x01) != 0) ? true : default(bool);
            var recordToFollow = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x02) != 0) ? true : default(bool);
            var interrupted = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x04) != 0) ? true : default(bool);
            // Example: body byte 0 of 0x2B gives lastAvailableRecord true, recordToFollow true,
            // interrupted false and requestId (0x2B & 0xF8) >> 3 = 5.
            var requestId = (bytes.Count < 3+1 ? default(byte) : (byte)((bytes.Array[bytes.Offset+3+0] & 0xF8) >> 3));
            var firstFrameAfterPowerup = (bytes.Count >= 3+2 && (bytes.Array[bytes.Offset+3+1] & 0x01) != 0) ? true : default(bool);
            var dataVolatile = (bytes.Count >= 3+2 && (bytes.Array[bytes.Offset+3+1] & 0x02) != 0) ? true : default(bool);
            // Bit 7 of body byte 1 is masked off; 0x15 gives firstFrameAfterPowerup true,
            // dataVolatile false and bootCount (0x15 & 0x7C) >> 2 = 5.
            var bootCount = (bytes.Count < 3+2 ? default(byte) : (byte)((bytes.Array[bytes.Offset+3+1] & 0x7C) >> 2));
            var sequenceNumber = (bytes.Count < 3+6 ? default(uint) : bytes.GetUInt32(3+2, isBigEndian: true));
            var timestamp = (bytes.Count < 3+10 ? default(uint) : bytes.GetUInt32(3+6, isBigEndian: true));
            var numberOfValidFrames = (bytes.Count < 3+12 ? default(ushort) : bytes.GetUInt16(3+10, isBigEndian: true));
            var frameBytes = length-12 <= 0 ? EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset+3+12, length-12);
			// Bytes past header plus body are handed on for the next record; 20 input bytes with
			// length 14 leave 3, while exactly 17 leave an empty segment.
			remainingBytes = bytes.Count > length+3 ? bytes.Skip(length+3) : EmptyByteArray;
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes);
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsOwnVoiceDetectionShortPeriodModalityV1
	{
        // ReSharper disable once MemberHidesStaticFromOuterClass
        [UsedImplicitly, PublicAPI]
		public static ModalityIdentifiers CmdId => ModalityIdentifiers.OwnVoiceDetectionShortPeriod;

		public override string ToString()
		{
			return ToString(true);
		}

		/// <summary>
		/// Builds a one-line summary of every parsed field. includeFrames adds the frame byte count
		/// and each byte as 0xNN, and the raw record bytes are always appended as hex.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			var builder = new StringBuilder("MmsOwnVoiceDetectionShortPeriodModalityV1(");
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
			if (includeFrames)
			{
				builder.Append($", FrameBytes: {FrameBytes.Count}");
				for (var i=0; i<FrameBytes.Count; i++)
					builder.Append(" 0x"+FrameBytes[i].ToString("X2"));
			}
			builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// Returns the record's own slice of the input, not a fresh encoding, so it matches what
		/// was received byte for byte.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
