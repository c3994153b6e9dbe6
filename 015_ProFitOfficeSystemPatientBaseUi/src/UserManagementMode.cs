namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// The mode of User Management.
	/// </summary>
	public enum UserManagementMode
	{
		/// <summary>
		/// Initial mode
		/// </summary>
		Initial,

		/// <summary>
		/// Add mode
		/// </summary>
		Add,

		/// <summary>
		/// Edit mode
		/// </summary>
		Edit
	}
}
