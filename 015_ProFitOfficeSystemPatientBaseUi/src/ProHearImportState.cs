namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// The state of the HIS/ProHEAR import state.
	/// </summary>
	public enum ProHearImportState
	{
		/// <summary>
		/// The initial state.
		/// </summary>
		Initial,

		/// <summary>
		/// The normal state.
		/// </summary>
		Normal,

		/// <summary>
		/// The cannot locate state.
		/// </summary>
		CannotLocate,

		CanStartImport,

		Menu
	}
}
