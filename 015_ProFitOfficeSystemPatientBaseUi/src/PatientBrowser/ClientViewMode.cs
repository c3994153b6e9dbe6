namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
	/// <summary>
	/// The mode that the client view should be in.
	/// </summary>
	public enum ClientViewMode
	{
		/// <summary>
		/// Displays the client sessions
		/// </summary>
		Sessions,

		/// <summary>
		/// Displays the comments
		/// </summary>
		Comments,

		/// <summary>
		/// Displays the client profile
		/// </summary>
		Profile,

		Searchable,

		Disabled
	}
}
