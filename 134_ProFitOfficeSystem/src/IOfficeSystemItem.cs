using System;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// A persisted item of a fitting session (hearing aid, fitting, journal, measurement).
	/// </summary>
	public interface IOfficeSystemItem : IOfficeSystemBaseItem
	{
		ItemRecordType Type { get; }
		object Id { get; }
		DateTime SessionTimestampUtc { get; }
		string UserInitials { get; }
		string Description { get; }
		OfficeSystemItemDataHeader DataHeader { get; }
		byte[] FastViewData { get; set; }
		bool IsDirty { get; }

		event EventHandler IsDirtyChanged;

		void SetDirty();
		void Unfetch();
		void Save(DateTime sessionTimestamp);
		void Clone();
		void Delete();
	}
}
