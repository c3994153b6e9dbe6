using System;

using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;

namespace ProFit.OfficeSystem
{
	/// <summary>
	/// One stored record of an office system (a Noah action, a PatientBase action, a standalone
	/// file): its metadata, public and private data, saved and deleted through the store.
	/// </summary>
	public interface IOfficeSystemItemRecord : IDisposable
	{
		object Id { get; }
		ItemRecordType Type { get; }
		DateTime SessionTimestamp { get; set; }
		DateTime CreateDate { get; }
		DateTime LastModifiedDate { get; }
		string UserInitials { get; }
		string Description { get; set; }
		short DataTypeFormat { get; set; }
		OfficeSystemItemDataHeader DataHeader { get; set; }
		byte[] PublicData { get; set; }
		byte[] PrivateData { get; set; }

		IManufacturerInfo GetManufacturerInfo();
		void SetFastView(byte[] fastViewData);
		void Save();
		void Delete();
	}
}
