namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemOperationType
	{
		Launch,

		Calibration,

		UnaidedMeasurement,

		AidedMeasurement,

		// 096 AutoRealEar: the view model's setup status and the IMC tool's verification controller are the launch
		VerificationController = Launch,
		Setup = Launch
	}
}
