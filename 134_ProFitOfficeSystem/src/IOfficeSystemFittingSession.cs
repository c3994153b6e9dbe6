using System;
using System.Collections.Generic;

using ProFit.Framework.Components;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The items saved together under one session timestamp: the hearing aids and fittings of both
	/// sides, their measurements and the journal.
	/// </summary>
	public interface IOfficeSystemFittingSession : IOfficeSystemBaseItem // AppController.NavigateToDefaultScreenForItem opens a session handed to it as its starting item
	{
		event EventHandler IsDirtyChanged;

		IEnumerable<IOfficeSystemItem> Items { get; }
		IReadOnlyPair<IOfficeSystemHearingAid> HearingAids { get; }
		IReadOnlyPair<IOfficeSystemHearingAid> HearingAidsNotFit { get; }
		IReadOnlyPair<IOfficeSystemFitting> Fittings { get; }
		IReadOnlyPair<IOfficeSystemMeasurement> RealEarMeasurements { get; }
		IOfficeSystemJournal Journal { get; }
		DateTime CreateDateUtc { get; }
		string UserDescription { get; }
		string ProductName { get; }
		FittingSide Side { get; }
		bool IsNew { get; }
		bool IsDirty { get; }
		bool IsSimulation { get; }
		bool IsDraft { get; }
		bool IsLegacy { get; }
		bool IsOverwritable { get; }

		void Add(IOfficeSystemItem item);
		void Save(string userDescription, DateTime sessionTimestampUtc);
		void SaveJournal(string userDescription, DateTime sessionTimestampUtc);
		void Clone();
		void Delete();
		void StageFastViewData(byte[] fastViewData);
	}
}
