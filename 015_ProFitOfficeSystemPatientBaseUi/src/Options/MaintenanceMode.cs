namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
	/// <summary>
	/// The mode that the maintenance is in.
	/// </summary>
	public enum MaintenanceMode
	{
		/// <summary>
		/// The maintenance of the data was selected.
		/// </summary>
		Data,

		/// <summary>
		/// The maintenance of the synchronization service was selected.
		/// </summary>
		Sync,

		/// <summary>
		/// The maintenance of the users was selected.
		/// </summary>
		Users
	}
}
