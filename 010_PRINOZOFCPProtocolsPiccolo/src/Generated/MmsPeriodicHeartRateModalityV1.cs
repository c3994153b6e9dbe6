/*
 * Parses and builds one periodic heart-rate record. It has a 3-byte header (command id 0x05 and a
 * big-endian body length), a 12-byte fixed part, then a run of 2-byte heart-rate frames. The
 * constructor calls FromBytes, which hands the frame area to
 * MmsPeriodicHeartRateModalityV1Frame.ArrayFromBytes. ToBytes encodes each frame through
 * MmsPeriodicHeartRateModalityV1Frame.ToBytes. Input left after the record is returned through
 * remainingBytes so the caller can continue with the next record.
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
	internal partial class MmsPeriodicHeartRateModalityV1
	{
		public MmsPeriodicHeartRateModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var values = FromBytes(rawBytes, out remainingBytes);
			// Keeps only header plus body when more data follows, measured up to where
			// remainingBytes begins; otherwise the whole input. This slice is what GetBytes
			// returns and ToString prints.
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
			Frame = values.Frame;
			// RequestId and BootCount are each decoded from five bits, so 0..31 covers every value
			// FromBytes can produce; the other bounds span their whole types.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", (byte)0, (byte)31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", (byte)0, (byte)31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, "SequenceNumber", 0u, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, "Timestamp", 0u, uint.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, "NumberOfValidFrames", (ushort)0, (ushort)65535);
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsPeriodicHeartRateModalityV1 : IMmsPeriodicHeartRateModalityV1, IMmsBaseModalityV1
	{
		private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Body length from the wire, excluding the 3-byte header: 12 plus two bytes per frame.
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
        /// Frames decoded from the body after the fixed part, one per whole 2-byte pair.
        /// </summary>
        public IReadOnlyList<IMmsPeriodicHeartRateModalityV1Frame> Frame { get; }
	}

	// ReSharper disable once PartialTypeWithSinglePart
	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantEmptyObjectOrCollectionInitializer")]
	internal partial class MmsPeriodicHeartRateModalityV1
	{
		/// <summary>
		/// Encodes header, fixed part and frames into a new list. Example: 3 frames give a length
		/// field of 12+3*2 = 18 and a result of 3+18 = 21 bytes.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<IMmsPeriodicHeartRateModalityV1Frame> frame)
		{
			var result = new List<byte>();
			result.AddRange(0x05.ToBigEndianBytes(1));
			var length = (ushort)(12+(frame.Count*2));
			result.AddRange(length.ToBigEndianBytes(2));
			var xb = default(byte);
			if (lastAvailableRecord) xb |= 0x01;
			if (recordToFollow) xb |= 0x02;
			if (interrupted) xb |= 0x04;
			// RequestId fills bits 3..7 above the three flags; requestId 2 with interrupted set
			// gives 0x10|0x04 = 0x14.
			xb |= (byte)(requestId << 3);
			result.Add(xb);
			xb = default(byte);
			if (firstFrameAfterPowerup) xb |= 0x01;
			if (dataVolatile) xb |= 0x02;
			// BootCount fills the bits above the two flags; bootCount 3 with dataVolatile set
			// gives 0x0C|0x02 = 0x0E.
			xb |= (byte)(bootCount << 2);
			result.Add(xb);
			result.AddRange(sequenceNumber.ToBigEndianBytes(4));
			result.AddRange(timestamp.ToBigEndianBytes(4));
			result.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
			foreach (var item in frame)
			{
				// Each frame adds two bytes, heart rate then flags, which is why length counts
				// frame.Count*2.
				result.AddRange(MmsPeriodicHeartRateModalityV1Frame.ToBytes(item.HeartRate, item.LowConfidence, item.Immature));
			}
            while (result.Count < 3) result.AddRange(new byte[] {0x00});
			return result;
		}

		/// <summary>
		/// Requires only the 3-byte header. Fixed-part fields fall back to false or zero when the
		/// segment ends before them, and the frame list is empty when length is 12 or less.
		/// </summary>
		public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<IMmsPeriodicHeartRateModalityV1Frame> Frame) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
			if (bytes.Count < 3) throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for MmsPeriodicHeartRateModalityV1");
			if (bytes.Array[bytes.Offset] != 0x05) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			var length = bytes.GetUInt16(1, isBigEndian: true);
			// The length field is checked against the available bytes only when it announces frame
			// data beyond the fixed part.
			if (length > 12 && bytes.Count < 3+length) throw new ArgumentOutOfRangeException("bytes", "Data contains fewer bytes than the length field of MmsPeriodicHeartRateModalityV1");
            var lastAvailableRecord = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x01) != 0) ? true : default(bool);
            var recordToFollow = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x02) != 0) ? true : default(bool);
            var interrupted = (bytes.Count >= 3+1 && (bytes.Array[bytes.Offset+3+0] & 0x04) != 0) ? true : default(bool);
            // Example: body byte 0 of 0x14 gives interrupted true, the other two flags false and
            // requestId (0x14 & 0xF8) >> 3 = 2.
            var requestId = (bytes.Count < 3+1 ? default(byte) : (byte)((bytes.Array[bytes.Offset+3+0] & 0xF8) >> 3));
            var firstFrameAfterPowerup = (bytes.Count >= 3+2 && (bytes.Array[bytes.Offset+3+1] & 0x01) != 0) ? true : default(bool);
            var dataVolatile = (bytes.Count >= 3+2 && (bytes.Array[bytes.Offset+3+1] & 0x02) != 0) ? true : default(bool);
            // Mask 0x7C drops bit 7 and the two flag bits; 0x0E gives dataVolatile true and
            // bootCount 3.
            var bootCount = (bytes.Count < 3+2 ? default(byte) : (byte)((bytes.Array[bytes.Offset+3+1] & 0x7C) >> 2));
            var sequenceNumber = (bytes.Count < 3+6 ? default(uint) : bytes.GetUInt32(3+2, isBigEndian: true));
            var timestamp = (bytes.Count < 3+10 ? default(uint) : bytes.GetUInt32(3+6, isBigEndian: true));
            var numberOfValidFrames = (bytes.Count < 3+12 ? default(ushort) : bytes.GetUInt16(3+10, isBigEndian: true));
            // The frame area starts at offset 15 and is length-12 bytes long. An odd count loses
            // its last byte, so length 15 gives 3 frame bytes and one frame.
            var frame = MmsPeriodicHeartRateModalityV1Frame.ArrayFromBytes(length-12 <= 0 ? EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset+3+12, length-12));
			// Anything past length+3 bytes is returned as the next input; otherwise remainingBytes
			// is empty.
			remainingBytes = bytes.Count > length+3 ? bytes.Skip(length+3) : EmptyByteArray;
			return (length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frame);
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsPeriodicHeartRateModalityV1
	{
        // ReSharper disable once MemberHidesStaticFromOuterClass
        [UsedImplicitly, PublicAPI]
		public static ModalityIdentifiers CmdId => ModalityIdentifiers.PeriodicHeartRate;

		public override string ToString()
		{
			return ToString(true);
		}

		/// <summary>
		/// Unlike the flat field list, frames are written one per line as "[i]: " plus the frame's
		/// own ToString, so the result spans several lines when includeFrames is true.
		/// </summary>
		public string ToString(bool includeFrames)
		{
			var builder = new StringBuilder("MmsPeriodicHeartRateModalityV1(");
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
				builder.AppendLine($", Frame: {Frame.Count}");
				for (var i=0; i<Frame.Count; i++)
				{
					builder.Append($"[{i}]: ");
					builder.AppendLine(Frame[i].ToString());
				}
			}
			builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// Returns the received slice, not a re-encoding through ToBytes.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
