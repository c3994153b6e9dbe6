namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
	/// <summary>
	/// The view mode of the patient browser
	/// </summary>
	public enum ViewMode
	{
		/// <summary>
		/// The user is searching for a specific patient.
		/// </summary>
		Search,

		/// <summary>
		/// The user is viewing the recent patients.
		/// </summary>
		Recent
	}
}
