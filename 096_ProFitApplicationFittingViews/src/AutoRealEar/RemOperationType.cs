namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemOperationType
	{
		Launch,

		Calibration,

		UnaidedMeasurement,

		AidedMeasurement
	}
}
