/*
 * Extends an action with read-only status-update details: database, transaction and update IDs,
 * status, session date and an XML document.
 */
using System;
using ProFit.OfficeSystem;

namespace MineDex.OfficeSystem.Noah3Compatibility
{
	public interface IStatusUpdateWrapper : IActionWrapper
	{
		string DatabaseID { get; }
		int TransactionID { get; }
		int TransactionItemID { get; }
		int StatusUpdateID { get; }
		UpdateStatus Status { get; }
		DateTime SessionDate { get; }
		System.Xml.XmlDocument Document { get; }
	}
}
