/*
 * Real-ear measurement wizard actions, numbered 0 to 4 in declaration order.
 */
namespace ProFit.DataTracking.DataTrackingObjects
{
	public enum RealEarMeasurementWizardAction : int
	{
		StartCaliberation,
		StartUnaidedMeasurement,
		StartAidedMeasurement,
		StartManualAdjustMeasurement,
		TargetMatch
	}
}
