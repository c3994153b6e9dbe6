/*
 * The level of calibration a real-ear tool supports, from none to full calibration.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemToolCalibrationCapability
	{
		NotSupported,
		Verification,
		Calibration
	}
}
