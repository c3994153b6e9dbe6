namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// The status of a sync progress item.
	/// </summary>
	public enum SyncProgressItemStatus
	{
		/// <summary>
		/// Not started.
		/// </summary>
		NotStarted,
		
		/// <summary>
		/// In progress
		/// </summary>
		InProgress,

		/// <summary>
		/// Completed
		/// </summary>
		Complete
	}
}
