namespace ProFit.Application.FittingViews
{
	/// <summary>
	/// Selects which curves and stimulus options a graph menu shows; the same value is judged per
	/// MenuItemCommandContext.
	/// </summary>
	public enum MenuItemCommand
	{
		CouplerGain,
		CouplerOutput,
		PredictedInsertionGain,
		RealEarResponse,
		Multicurve,
		InputTypeSpeech,
		InputTypeSinusoid,
		DisplayInput,
		DisplayMaxStableGain,

		// members the application main part (042) uses
		g2CG = 9,
		g2CSPL = 10,
		gDeviceGain = 11,
		gInput = 12,
		gMulticurve = 13,
		gSIG = 14,
		gSRESPL = 15,
		gSinusoid = 16,
		gSpeech = 17
	}
}
