/*
 * Describes one stored action: its private and public binary data, dates, description, data type
 * code and format. It also offers operations to delete the action, read its manufacturer, link a
 * referenced action and set fast-view data. Callers dispose it after each use.
 */
using System;

namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// Wraps an action stored in the Noah database.
	/// </summary>
	public interface IActionWrapper : IDisposable
	{
		object OriginalAction { get; }
		object OriginalActionId { get; }
		byte[] PrivateData { get; set; }
		byte[] PublicData { get; set; }
		DateTime ActionGroup { get; set; }
		DateTime CreateDate { get; set; }
		DateTime LastModifiedDate { get; set; }
		string Description { get; set; }
		string UserInitials { get; }
		Noah3DataTypeCode DataTypeCode { get; set; }
		short DataTypeFormat { get; set; }

		void Delete();
		ProFit.OfficeSystem.Interfaces.IManufacturerInfo GetManufacturerInfo();

		void AddReferencedAction(IActionWrapper action);

		void SetFastView(byte[] fastViewData);
	}
}
