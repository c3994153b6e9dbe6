namespace ProFit.OfficeSystem
{
	/// <summary>
	/// Underlying type is short; Unknown is 0, so a default or unset value reads as Unknown.
	/// </summary>
	public enum OfficeSystemClientGender : short
	{
		Unknown = 0,
		Male = 1,
		Female = 2,

		// 105 Dialogs: an undefined gender is Unknown
		Undefined = Unknown,
	}

	/// <summary>
	/// Subtype values are byte-sized and start at 0, so the default value is ProFit_HearingAid.
	/// </summary>
	public enum OfficeSystemHearingAidSubType : byte
	{
		ProFit_HearingAid = 0,
		ProFit_HearingAidSimulation = 1,
		ProFit_HearingAidWithoutFitting = 2,
		ProFit_HearingAidNone = 3,

	    // 052: members the MVC controllers and models name
	    Id = ProFit_HearingAid,
	    NG1Serial = ProFit_HearingAid,
	    NG1VirtualSerial = ProFit_HearingAidSimulation,
	    NotFit = ProFit_HearingAidWithoutFitting,
	    NotSelected = ProFit_HearingAidNone,
	}

	public enum OfficeSystemMeasurementSubType : byte
	{
		ProFit_Measurement_RealEarMeasurement = 0,

		// 065: a sub type it names
		Unknown = 1,
	}

	public enum OfficeSystemJournalSubType : byte
	{
		ProFit_Journal = 0,
		ProFit_Journal_SessionNotes = 1,

		// 065: its name for the session notes journal
		FittingSessionNotes = ProFit_Journal_SessionNotes,

	    // 052: members the MVC controllers and models name
	    None = ProFit_Journal,
	    SessionNotes = ProFit_Journal_SessionNotes,
	    BackupOnly = 2,
	}

	public enum OfficeSystemFittingSubType : byte
	{
		ProFit_Fitting = 0,
		ProFit_Fitting_Draft = 1,

	    // 052: members the MVC controllers and models name
	    ActiveDraft = ProFit_Fitting_Draft,
	}

	public enum OfficeSystemClientInformationSubType : byte
	{
		ProFit_ClientInformation_RemoteProgramming = 0,
	}
}
