using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
	/// <summary>
	/// Represents a multimodal record.
	/// </summary>
	public class MultimodalRecord : IMultimodalRecord
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="modalityIdentifier">Identifies the modality from which the record was obtained.</param>
		/// <param name="isLastAvailableRecord">If true, this is the last record since it is the most recent</param>
		/// <param name="isFirstFrameAfterBoot">If true, this it the most recent record after the device booted up.</param>
		/// <param name="isVolatile">If true, this record was retrieved from volatile storage and is not available after bootup.</param>
		/// <param name="bootCount">The number of times the device booted up.</param>
		/// <param name="sequenceNumber">The sequence number.</param>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="frameCount">If the modality is chunked, the number of chunks included in the record.</param>
		/// <param name="modalityUniqueData">The modality-unique fields that follow the platform header.</param>
		public MultimodalRecord(
			OperableModalityIdentifiers modalityIdentifier,
			bool isLastAvailableRecord,
			bool isFirstFrameAfterBoot,
			bool isVolatile,
			byte bootCount,
			uint sequenceNumber,
			uint timestamp,
			int frameCount,
			IReadOnlyList<byte> modalityUniqueData)
		{
			// Record payloads must be non-empty, matching the parsing constructor that requires at
			// least one byte after the header.
			modalityUniqueData.ThrowIfNullOrEmpty(nameof(modalityUniqueData));
			ModalityIdentifier = modalityIdentifier;
			IsLastAvailableRecord = isLastAvailableRecord;
			IsFirstFrameAfterBoot = isFirstFrameAfterBoot;
			IsVolatile = isVolatile;
			BootCount = bootCount;
			SequenceNumber = sequenceNumber;
			Timestamp = timestamp;
			FrameCount = frameCount;
			ModalityUniqueData = modalityUniqueData;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="notificationData">The notification data containing the record.</param>
		public MultimodalRecord(IReadOnlyList<byte> notificationData)
		{
			notificationData.ThrowIfNull(nameof(notificationData));

			// Header layout: bytes 0 to 3 are the notification header, byte 4 holds flags and boot
			// count, 5 to 8 the sequence number, 9 to 12 the timestamp, 13 to 14 the frame count.
			const int recordNotificationHeaderSize = 15;
			notificationData.Count.ThrowIfLessThan(nameof(notificationData.Count), recordNotificationHeaderSize + 1);

			// Checked again here because this constructor can be called directly, not only from
			// the notification parser.
			if ((notificationData[3] & (byte)0x02) == 0)
			{
				throw new InvalidOperationException("Cannot create a record from a multimodal notification indicating no record is present.");
			}

			ModalityIdentifier = (OperableModalityIdentifiers)notificationData[0];
			IsLastAvailableRecord = (notificationData[3] & (byte)0x01) != 0;
			IsFirstFrameAfterBoot = (notificationData[4] & (byte)0x01) != 0;
			IsVolatile = (notificationData[4] & (byte)0x02) != 0;
			// Bits 2 to 6 of byte 4 hold a boot count of 0 to 31; bit 7 is not read.
			BootCount = (byte)((notificationData[4] & (byte)0x7C) >> 2);
			SequenceNumber = notificationData.Skip(5).Take(4).ToArray().ToUIntBigEndian();
			Timestamp = notificationData.Skip(9).Take(4).ToArray().ToUIntBigEndian();
			// Frame count is a big-endian unsigned 16-bit value, so it ranges from 0 to 65535.
			FrameCount = notificationData.GetUInt16(13, isBigEndian: true);

			// Copy the record
			var numberOfBytesInRecord = notificationData.Count - recordNotificationHeaderSize;
			// A 20-byte notification yields a 5-byte payload.
			var record = new byte[numberOfBytesInRecord];
			var notification = notificationData.AsList();
			notification.CopyTo(recordNotificationHeaderSize, record, 0, numberOfBytesInRecord);
			ModalityUniqueData = record;
		}

		/// <inheritdoc/>
		public OperableModalityIdentifiers ModalityIdentifier { get; }

		/// <inheritdoc/>
		public bool IsLastAvailableRecord { get; }

		/// <inheritdoc/>
		public bool IsFirstFrameAfterBoot { get; }

		/// <inheritdoc/>
		public bool IsVolatile { get; }

		/// <inheritdoc/>
		public byte BootCount { get; }

		/// <inheritdoc/>
		public uint SequenceNumber { get; }

		/// <inheritdoc/>
		public uint Timestamp { get; }

		/// <inheritdoc/>
		public int FrameCount { get; }

		/// <inheritdoc/>
		public IReadOnlyList<byte> ModalityUniqueData { get; }

		/// <inheritdoc/>
		public override string ToString()
		{
			var separator = Environment.NewLine;
			return $"ModalityIdentifier: {ModalityIdentifier}{separator}IsLastAvailableRecord: {IsLastAvailableRecord}{separator}IsFirstFrameAfterBoot: {IsFirstFrameAfterBoot}{separator}IsVolatile: {IsVolatile}{separator}SequenceNumber: {SequenceNumber}{separator}Timestamp: {Timestamp}{separator}FrameCount: {FrameCount}{separator}ModalityUniqueData: {ModalityUniqueData.ToHexString(" ")}";
		}
	}
}
