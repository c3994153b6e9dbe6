namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// The synchronization state of the Patient Base.
	/// </summary>
	public enum PatientBaseSyncState
	{
		/// <summary>
		/// The success/completed state.
		/// </summary>
		Success,

		/// <summary>
		/// The in progress state.
		/// </summary>
		InProgress,

		/// <summary>
		/// The manual sync button that is displayed.
		/// </summary>
		Manual,

		/// <summary>
		/// The disconnect state.
		/// </summary>
		Disconnected,

		/// <summary>
		/// The error state.
		/// </summary>
		Error,

		/// <summary>
		/// The incompatible major version state.
		/// </summary>
		IncompatibleMajorVersion,

		/// <summary>
		/// The incompatible minor version state.
		/// </summary>
		IncompatibleMinorVersion
	}
}
