using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
	/// <summary>
	/// Represents a multimodal notification.
	/// </summary>
	public class MultimodalNotification : IMultimodalNotification
	{
		/// <summary>
		/// The minimum number of bytes expected, corresponding to the notification header.
		/// </summary>
		public const int MinimumByteCount = 4;

		/// <summary>
		/// Initializes a new instance of the <see cref="MultimodalNotification"/> class.
		/// </summary>
		/// <param name="modalityIdentifier">The modality to which the notification belongs.</param>
		/// <param name="hasMostRecentRecordBeenProvided">When true, the current record is the most recent available record. Available records are replayed
		/// starting at the oldest and continuing to the newest, following the set rate limit.</param>
		/// <param name="isCanceled">When true, this notification contains the final record, the response to a stop records request.</param>
		/// <param name="requestId">The value of the request id in the last start records request received for the modality.</param>
		/// <param name="record">The multimodal record.</param>
		public MultimodalNotification(OperableModalityIdentifiers modalityIdentifier, bool hasMostRecentRecordBeenProvided, bool isCanceled, int requestId, IMultimodalRecord record)
		{
			ModalityIdentifier = modalityIdentifier;
			HasMostRecentRecordBeenProvided = hasMostRecentRecordBeenProvided;
			IsCanceled = isCanceled;
			RequestId = requestId;
			Record = record;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MultimodalNotification"/> class.
		/// </summary>
		/// <param name="notificationData">The notification data, including the notification header and the record payload (if applicable).</param>
		public MultimodalNotification(IReadOnlyList<byte> notificationData)
		{
			notificationData.ThrowIfNull(nameof(notificationData));
			// Fewer than four bytes cannot hold the header, so such input throws before any byte
			// is indexed.
			notificationData.Count.ThrowIfLessThan(nameof(notificationData.Count), MinimumByteCount);

			ModalityIdentifier = (OperableModalityIdentifiers)notificationData[0];
			// Byte 3 packs the flags: bit 0 most recent, bit 1 record present, bit 2 canceled,
			// bits 3 to 7 the request id.
			HasMostRecentRecordBeenProvided = (notificationData[3] & (byte)0x01) != 0;
			IsCanceled = (notificationData[3] & (byte)0x04) != 0;
			// The top five bits give a request id of 0 to 31; for example 0x2B yields (0x28 >> 3)
			// = 5.
			RequestId = (notificationData[3] & (byte)0xF8) >> 3;

			// The record parser reads the whole notification again, header included, and applies
			// its own 16-byte minimum.
			if ((notificationData[3] & (byte)0x02) != 0)
			{
				// A record is present - construct it
				Record = new MultimodalRecord(notificationData);
			}
			else if (notificationData.Count > MinimumByteCount)
			{
				var recordByteCount = notificationData.Count - MinimumByteCount;
				var notificationDataHex = notificationData.ToHexString(" ");
				throw new InvalidOperationException($"Received a multimodal notification containing {recordByteCount} record bytes, but the notification header indicates no record should be present. Notification data: {notificationDataHex}");
			}
		}

		/// <inheritdoc/>
		public OperableModalityIdentifiers ModalityIdentifier { get; }

		/// <inheritdoc/>
		public bool HasMostRecentRecordBeenProvided { get; }

		/// <inheritdoc/>
		public bool IsCanceled { get; }

		/// <inheritdoc/>
		public int RequestId { get; }

		/// <inheritdoc/>
		public IMultimodalRecord Record { get; }

		/// <inheritdoc/>
		public override string ToString()
		{
			var separator = Environment.NewLine;
			var recordText = Record == null ? " None" : separator + Record.ToString().Indent(1);

			return $"ModalityIdentifier: {ModalityIdentifier}{separator}HasMostRecentRecordBeenProvided: {HasMostRecentRecordBeenProvided}{separator}IsCanceled: {IsCanceled}{separator}RequestId: {RequestId}{separator}Record:{recordText}";
		}
	}
}
