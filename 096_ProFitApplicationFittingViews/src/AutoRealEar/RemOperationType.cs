namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemOperationType
	{
		Launch,

		Calibration,

		UnaidedMeasurement,

		AidedMeasurement,

		// 096 AutoRealEar: the operation types the view model and the IMC tools name
		VerificationController,
		Setup
	}
}
