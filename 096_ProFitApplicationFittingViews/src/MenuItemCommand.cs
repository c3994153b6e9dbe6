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

		// the names the application main part (042) keys the display menu's commands by (Menu/MenuManager.cs pairs them)
		g2CG = CouplerGain,
		g2CSPL = CouplerOutput,
		gDeviceGain = DisplayMaxStableGain,
		gInput = DisplayInput,
		gMulticurve = Multicurve,
		gSIG = PredictedInsertionGain,
		gSRESPL = RealEarResponse,
		gSinusoid = InputTypeSinusoid,
		gSpeech = InputTypeSpeech
	}
}
