namespace ProFit.OfficeSystem.Interface.Noah4
{
	/// <summary>
	/// A notification from Noah 4 as the office system code handles it (mapped from the
	/// notifications the module API delivers).
	/// </summary>
	public enum Noah4NotificationType
	{
		Unknown,
		NONE,
		Invalid,
		AUDIOGRAM,
		AUDIOGRAM_DELETE,
		NEW_SPEECH_AUDIOGRAM,
		AfterSwitchingPatients,
		BeforeSwitchReject,
		ClientAssociatedDataChanged,
		ClientChanged,
		ClientDetailsChanged,
		ClientSecuredDataChanged,
		ClientSessionListChanged,
		ClientUpdate,
		CloseCounsellingStatusView,
		CurrentActionChanged,
		CurrentPatientChanged,
		CurrentPatientCleared,
		CurrentSessionChanged,
		CurrentUserChanged,
		CurrentUserSetupChanged,
		Debug,
		Error,
		HearingDeviceChanged,
		Message,
		ModuleClosing,
		ModuleDisconnect,
		MustDisconnect,
		NEW,
		NoahClosing,
		NoahStarted,
		Notify,
		PostActionChange,
		PostActionPublicDataChange,
		PostActionRemove,
		PreActionChange,
		PreActionPublicDataChange,
		PreActionRemove,
		ProtocolFilesChanged,
		SwitchedToActiveSession,
		SwitchingPatientsExpected,
		WarnEventAfterSwitchingPatients,
		Warning,

		// The Noah 4 audiogram's names of the notifications the root hands it when an audiogram action
		// changed or the audiometer's data came in.
		AUDIOGRAM_CHANGE = CurrentActionChanged,
		TRANSMITAUDIOGRAM = ClientAssociatedDataChanged,
	}
}
