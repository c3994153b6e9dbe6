/*
 * Declares the factory for office-system items. New hearing aids, fittings and measurements take a
 * side. Hearing aids, fittings and journals default to their ProFit subtype, while measurements
 * and client information need a subtype given. Stored item records are turned back into items by
 * CreateItem or TryCreateItem.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Creates new session items and materializes items from stored records.
	/// </summary>
	public interface IOfficeSystemItemFactory
	{
		IOfficeSystemHearingAid CreateHearingAid(Side side, OfficeSystemHearingAidSubType subType = OfficeSystemHearingAidSubType.ProFit_HearingAid);
		IOfficeSystemFitting CreateFitting(Side side, OfficeSystemFittingSubType subType = OfficeSystemFittingSubType.ProFit_Fitting);
		IOfficeSystemJournal CreateJournal(OfficeSystemJournalSubType subType = OfficeSystemJournalSubType.ProFit_Journal);
		IOfficeSystemMeasurement CreateMeasurement(Side side, OfficeSystemMeasurementSubType subType);
		IOfficeSystemClientInformation CreateClientInformation(OfficeSystemClientInformationSubType subType);
		IOfficeSystemItem CreateItem(IOfficeSystemItemRecord itemRecord);
		IOfficeSystemItem TryCreateItem(IOfficeSystemItemRecord itemRecord);
	}
}
