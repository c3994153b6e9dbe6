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
	}
}
