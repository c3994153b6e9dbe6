using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Implementation of the IMmsFeedbackCancellerLongPeriodModalityV1 interface
	/// </summary>
	internal class MmsFeedbackCancellerLongPeriodModalityV1 : IMmsFeedbackCancellerLongPeriodModalityV1
	{
		/// <summary>
		/// Cmd id for this modality
		/// </summary>
		public static ModalityIdentifiers CmdId { get; }
			= ModalityIdentifiers.FeedbackCancellerLongPeriod;

		/// <summary>
		/// Raw bytes from which this modality was created.  Any remaining bytes from creation
		/// of the modality from the byte stream may be stored here.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public MmsFeedbackCancellerLongPeriodModalityV1(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// Unlike the accelerometer record, the payload after the header is not split into
			// frames. It is kept as a view over the input array.
			var vals = FromBytes(rawBytes, out remainingBytes);
			// If any remaining bytes exist store them in raw bytes but only the amount used
			this._rawBytes = (remainingBytes.Count > 0) ?
				new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
			
			Length = vals.Length;
			LastAvailableRecord = vals.LastAvailableRecord;
			RecordToFollow = vals.RecordToFollow;
			Interrupted = vals.Interrupted;
			RequestId = vals.RequestId;
			FirstFrameAfterPowerup = vals.FirstFrameAfterPowerup;
			DataVolatile = vals.DataVolatile;
			BootCount = vals.BootCount;
			SequenceNumber = vals.SequenceNumber;
			Timestamp = vals.TimeStamp;
			NumberOfValidFrames = vals.NumberOfValidFrames;
			// FrameBytes shares the caller's array, so any later writes to that array show through
			// here.
			FrameBytes = vals.FrameBytes;
			// The request id and the boot count each occupy five bits of a flag byte, which limits
			// them to 0 to 31.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(BootCount, "BootCount", 0, 31);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(SequenceNumber, "SequenceNumber", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(Timestamp, "Timestamp", 0, UInt32.MaxValue);
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfValidFrames, "NumberOfValidFrames", 0, UInt16.MaxValue);
		}
		
		/// <summary>
		/// Length of the modality:
		/// Payload data size
		/// </summary>
		public UInt16 Length { get; }
	
		/// <summary>
		/// Last Record:
		/// This flag is set if there are no further records available in the
		/// ring buffer.
		/// </summary>
		public Boolean LastAvailableRecord { get; }

		/// <summary>
		/// Record to follow:
		/// This flag is set if there are further records waiting to be sent; it is set
		/// until the last record in the sequence is reported.
		/// </summary>
		public Boolean RecordToFollow { get; }

		/// <summary>
		/// RecordInterrupted:
		/// This flag is set if the record has been intertupted due to overflow or asynchronous
		/// shut down by sensor or underlying fault.  The record may look damage free (not
		/// displays a format fault), however the record links and numbers displays
		/// a break in the record chain.
		/// EMG/kinematic) and the beginning of a series of eight frames of data of size equal to
		/// the ADCBYTES.
		/// </summary>
		public Boolean Interrupted { get; }
	
		/// <summary>
		/// RequestId:
		/// Command line parameter specifying a request id for modality items
		/// </summary>
		public Byte RequestId { get; }
	
		/// <summary>
		/// First frame after power up:
		/// This flag is set in the first record been generated after power up.
		/// It is an indication to the application that the set sequence is
		/// continuous with the last set it received.
		/// </summary>
		public Boolean FirstFrameAfterPowerup { get; }

		/// <summary>
		/// Data volatile:
		/// When set, asserts that data has not been been admitted to Flash.
		/// It may be present on the SPI output but not been commit to memory.
		/// Ths flag indicates that a sudden power disruption would prevent
		/// this frame been written to Flash. This would be expected when
		/// data collection is been halted and end of collection.
		/// </summary>
		public Boolean DataVolatile { get; }

		/// <summary>
		/// Boot Count:
		/// Number of power cycles since last Flash Erase.
		/// </summary>
		public Byte BootCount { get; }
	
		/// <summary>
		/// Sequence Number:
		/// Outputs the sequence number of the first data frame in this record relative
		/// to the beginning of the collection.
		/// </summary>
		public UInt32 SequenceNumber { get; }
	
		/// <summary>
		/// Time Stamp:
		/// MAX(ts) Up to the hardware system memory count (TBD)
		/// Time Stamp of the first sample of the series of eight frames of data sent to
		/// the SPI master.  The Timestamp records the time since onset of
		/// the data collection
		/// </summary>
		public UInt32 Timestamp { get; }
	
		/// <summary>
		/// Number Of Valid Frames:
		/// 0 … 8
		/// This field specifies how many Frames records of data has been transfer with this record.
		/// </summary>
		public UInt16 NumberOfValidFrames { get; }
	
		/// <summary>
		/// Frame:
		/// count of number valid frames
		/// Contains a series of 8 frames of data of size equal to the ADCBYTES. The occupancy
		/// of this field is diagnosed by the record length which specifies the actual length
		/// of the Frame record. This record contains shows only the number of frames
		/// captured in the Frame field and may represent the actual number captured in a time
		/// slot.  However, this field max size should always be able to transfer 8 Frames before
		/// time slot is complete.
		/// </summary>
		public IReadOnlyList<byte> FrameBytes { get; }
	
		/// <summary>
		/// Create a byte array from the Modality data
		/// </summary>
		public static IReadOnlyList<Byte> ToBytes(
			Boolean lastAvailableRecord,
			Boolean recordToFollow,
			Boolean interrupted,
			Byte requestId,
			Boolean firstFrameAfterPowerup,
			Boolean dataVolatile,
			Byte bootCount,
			UInt32 sequenceNumber,
			UInt32 timestamp,
			UInt16 numberOfValidFrames,
			IReadOnlyList<Byte> frameBytes)
		{
			var result = new List<byte>();
			
			// cmdid
			result.AddRange(((int) CmdId).ToBigEndianBytes(1));

			// The payload is written unchanged, so the length is the 12 header bytes plus the
			// payload size. For example, 20 payload bytes give 32.
			UInt16 length = (UInt16) (12 + frameBytes.Count);
			result.AddRange(length.ToBigEndianBytes(2));

			var byte1 = (byte) 0;
			if (lastAvailableRecord)
			{
				byte1 |= 0b00000001;
			}
			if (recordToFollow)
			{
				byte1 |= 0b00000010;
			}
			if (interrupted)
			{
				byte1 |= 0b00000100;
			}
			// A request id above 31 loses its high bits in the byte cast instead of raising an
			// error.
			byte1 |= (byte) (requestId << 3);
			result.Add(byte1);
			
			var byte2 = (byte) 0;
			if (firstFrameAfterPowerup)
			{
				byte2 |= 0b00000001;
			}
			if (dataVolatile)
			{
				byte2 |= 0b00000010;
			}
			// A boot count of 32 or more spills into bit 7, which decoding masks off.
			byte2 |= (byte) (bootCount << 2);
			result.Add(byte2);
			
			// sequenceNumber
			result.AddRange(sequenceNumber.ToBigEndianBytes(4));
			
			// timestamp
			result.AddRange(timestamp.ToBigEndianBytes(4));
			
			// numberOfValidFrames
			result.AddRange(numberOfValidFrames.ToBigEndianBytes(2));
			
			// frame
			result.AddRange(frameBytes);
			// Make sure there are a minimum of three payload byte
			if (result.Count < 3)
			{
				result.AddRange(new Byte[3 - result.Count]);
			}
			return result;
		}
		
		/// <summary>
		/// Create a new Modality from the contents of the specified byte array
		/// </summary>
		public static (
			UInt16 Length,
			Boolean LastAvailableRecord,
			Boolean RecordToFollow,
			Boolean Interrupted,
			Byte RequestId,
			Boolean FirstFrameAfterPowerup,
			Boolean DataVolatile,
			Byte BootCount,
			UInt32 SequenceNumber,
			UInt32 TimeStamp,
			UInt16 NumberOfValidFrames,
			IReadOnlyList<Byte> FrameBytes) FromBytes(
			ArraySegment<Byte> bytes,
			out ArraySegment<Byte> remainingBytes)
		{
			// Data must contain, at a minimum, the payload byte plus one byte for cmd and one bytes for length
			if (bytes.Count < 3)
			{
				// Shorter headers still decode, with each missing field left at zero or false.
				throw new ArgumentOutOfRangeException("bytes", "Data contains less than the minimum number of bytes for MmsFeedbackCancellerLongPeriodModalityV1");
			}
			
			// If there is a cmd id it must match this class'.
			if (bytes.Array[bytes.Offset] != (Byte) CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);
			}
			
			// length
			UInt16 localLength = bytes.GetUInt16(1, true);
			
			
			// lastAvaiableRecord
			var localArrayIndex = 3;
			var localLastAvailableRecord = false;
			// If we have the flag byte
			if (bytes.Count >= localArrayIndex + 1)
			{
				// Else get the value from the array
				localLastAvailableRecord = (bytes.Array[bytes.Offset + localArrayIndex] & 0b00000001) > 0;
			}
			
			// recordToFollow
			localArrayIndex = 3;
			var localRecordToFollow = false;
			// If we have the flag byte
			if (bytes.Count >= localArrayIndex + 1)
			{
				// Else get the value from the array
				localRecordToFollow = (bytes.Array[bytes.Offset + localArrayIndex] & 0b00000010) > 0;
			}
			
			// interrupted
			localArrayIndex = 3;
			var localInterrupted = false;
			// If we have the flag byte
			if (bytes.Count >= localArrayIndex + 1)
			{
				// Else get the value from the array
				localInterrupted = (bytes.Array[bytes.Offset + localArrayIndex] & 0b00000100) > 0;
			}
			
			// requestId
			localArrayIndex = 3;
			var localRequestId = bytes.Count < localArrayIndex + 1
				? (Byte) 0 : (Byte) ((bytes.Array[bytes.Offset + localArrayIndex] & 0b11111000) >> 3);
			
			// firstFrameAfterPowerup
			localArrayIndex = 4;
			var localFirstFrameAfterPowerup = false;
			// If we have the flag byte
			if (bytes.Count >= localArrayIndex + 1)
			{
				// Else get the value from the array
				localFirstFrameAfterPowerup = (bytes.Array[bytes.Offset + localArrayIndex] & 0b00000001) > 0;
			}
			
			// dataVolatile
			localArrayIndex = 4;
			var localDataVolatile = false;
			// If we have the flag byte
			if (bytes.Count >= localArrayIndex + 1)
			{
				// Else get the value from the array
				localDataVolatile = (bytes.Array[bytes.Offset + localArrayIndex] & 0b00000010) > 0;
			}
			
			// bootCount
			localArrayIndex = 4;
			// Bit 7 of the second flag byte is excluded from the boot count.
			var localBootCount = bytes.Count < localArrayIndex + 1
				? (Byte) 0 : (Byte) ((bytes.Array[bytes.Offset + localArrayIndex] & 0b01111100) >> 2);
			
			// sequenceNumber
			var localSequenceNumber = bytes.Count < 9 ? (UInt32) 0 : bytes.GetUInt32(5, true);
			
			// timestamp
			var localTimestamp = bytes.Count < 13 ? (UInt32) 0 : bytes.GetUInt32(9, true);
			
			// numberOfValidFrames
			var localNumberOfValidFrames = bytes.Count < 15 ? (UInt16) 0 : bytes.GetUInt16(13, true);
			
			if (localLength > 12 && bytes.Count < localLength + 3)
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains fewer bytes than the length field of MmsFeedbackCancellerLongPeriodModalityV1 specifies");
			// frame
			var localFrame = (localLength - 12 <= 0)
				? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<Byte>(bytes.Array, bytes.Offset + 15, localLength - 12);
			
			// If there was more data to be read, create an array from the remaining data
			remainingBytes = (bytes.Count > localLength + 3) ? bytes.Skip(localLength + 3) : PiccoloProtocolExtensions.EmptyByteArray;
			
			// Return the populated item
			return (
				Length: localLength,
				LastAvailableRecord: localLastAvailableRecord,
				RecordToFollow: localRecordToFollow,
				Interrupted: localInterrupted,
				RequestId: localRequestId,
				FirstFrameAfterPowerup: localFirstFrameAfterPowerup,
				DataVolatile: localDataVolatile,
				BootCount: localBootCount,
				SequenceNumber: localSequenceNumber,
				TimeStamp: localTimestamp,
				NumberOfValidFrames: localNumberOfValidFrames,
				FrameBytes: localFrame);
		}
		
		/// <inheritdoc />
		public override string ToString()
		{
			return ToString(true);
		}
		
		/// <summary>
		/// Get a string representation of this modality
		/// </summary>
		public string ToString(bool includeFrames)
		{
			var result = new StringBuilder("MmsFeedbackCancellerLongPeriodModalityV1(");
			result.Append($"Length: {Length}");
			result.Append($", LastAvailableRecord: {LastAvailableRecord}");
			result.Append($", RecordToFollow: {RecordToFollow}");
			result.Append($", Interrupted: {Interrupted}");
			result.Append($", RequestId: {RequestId}");
			result.Append($", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}");
			result.Append($", DataVolatile: {DataVolatile}");
			result.Append($", BootCount: {BootCount}");
			result.Append($", SequenceNumber: {SequenceNumber}");
			result.Append($", Timestamp: {Timestamp}");
			result.Append($", NumberOfValidFrames: {NumberOfValidFrames}");
			if (includeFrames)
			{
				// Only the byte count and the bytes in hex are shown, because this payload has no
				// frame structure.
				result.Append($", FrameBytes: {FrameBytes.Count}");
				for (var frameBytesByteIndex = 0; frameBytesByteIndex < FrameBytes.Count; frameBytesByteIndex++)
				{
					result.Append(" 0x" + FrameBytes[frameBytesByteIndex].ToString("X2"));
				}
			}
			// This is the span consumed by this record only, including the three-byte prefix.
			result.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			result.Append(")");
			return result.ToString();
		}
		
		/// <summary>
		/// Get the byte array for this modality
		/// </summary>
		/// <returns></returns>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
