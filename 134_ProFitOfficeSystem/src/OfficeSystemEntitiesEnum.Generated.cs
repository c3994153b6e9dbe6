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
	}

	public enum OfficeSystemMeasurementSubType : byte
	{
		ProFit_Measurement_RealEarMeasurement = 0,

		// 065: a sub type no file numbers: the next number
		Unknown = 1,
	}

	public enum OfficeSystemJournalSubType : byte
	{
		ProFit_Journal = 0,
		ProFit_Journal_SessionNotes = 1,

		// 065: its name for the session notes journal
		FittingSessionNotes = ProFit_Journal_SessionNotes,
	}

	public enum OfficeSystemFittingSubType : byte
	{
		ProFit_Fitting = 0,
		ProFit_Fitting_Draft = 1,
	}

	public enum OfficeSystemClientInformationSubType : byte
	{
		ProFit_ClientInformation_RemoteProgramming = 0,
	}
}
