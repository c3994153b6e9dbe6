/*
 * Outcome of the real-ear measurement wizard; Unknown is the enum's default value.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RealEarMeasurementWizardResult
	{
		Unknown,

		Completed,

		Cancelled
	}
}
