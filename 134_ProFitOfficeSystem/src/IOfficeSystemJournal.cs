namespace ProFit.OfficeSystem
{
	/// <summary>
	/// The journal (session notes) of a session.
	/// </summary>
	public interface IOfficeSystemJournal : IOfficeSystemJsonItem
	{
		OfficeSystemJournalSubType SubType { get; }
		string UserDescription { get; set; }
		byte[] Body { get; }
		bool HasBody { get; }
		void UpdateSubType(OfficeSystemJournalSubType subType, string bodyContent = null);
	}
}
