using System;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Extension methods on item records.
	/// </summary>
	public static class OfficeSystemEnumExtensions
	{
		/// <summary>Determines whether the specified <see cref="IOfficeSystemItemRecord" /> represents an item type and subtype that can be recognized and handled by the application.</summary>
		/// <param name="itemRecord">The <see cref="IOfficeSystemItemRecord" /> to be evaluated.</param>
		/// <returns><b>true</b> if the specified item record is recognized; otherwise, <b>false</b>.</returns>
		public static bool IsRecognizedFittingSessionItem(this IOfficeSystemItemRecord itemRecord)
		{
			// A record counts as recognized only when its subtype is a defined value of the enum
			// for its type; unknown types are always rejected.
			switch (itemRecord.Type)
			{
				case ProFit.OfficeSystem.Interface.ItemRecordType.HearingAid:
				case ProFit.OfficeSystem.Interface.ItemRecordType.HearingAidOppositeSide:
					return Enum.IsDefined(typeof(OfficeSystemHearingAidSubType),
						itemRecord.DataHeader.SubType);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Fitting:
				case ProFit.OfficeSystem.Interface.ItemRecordType.FittingOppositeSide:
					return Enum.IsDefined(typeof(OfficeSystemFittingSubType),
						itemRecord.DataHeader.SubType);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Journal:
					return Enum.IsDefined(typeof(OfficeSystemJournalSubType),
						itemRecord.DataHeader.SubType);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Measurement:
				case ProFit.OfficeSystem.Interface.ItemRecordType.MeasurementOppositeSide:
					return Enum.IsDefined(typeof(OfficeSystemMeasurementSubType),
						itemRecord.DataHeader.SubType);
				default:
					return false;
			}
		}
	}
}
