/*
 * Lists every layout an auto-fit card can take. It covers the states before, during and after a
 * run, such as unreliable measurements and errors. It also holds the layouts of the command area,
 * which share this one enum.
 */
namespace ProFit.Application.FittingViews.AutoFit
{
	public enum AutoFitCardLayout
	{
		NotRun,
		Disconnected,
		NotInitialized,
		FbcNotInitialized,
		InProgress,
		FeedbackMeasured,
		FeedbackNotMeasured,
		OperationCompletedSuccess,
		OperationCompletedSuccessMeasureOnly,
		OperationPreviouslyCompleted,
		UnreliableMeasurementFirst,
		UnreliableMeasurementRepeat,
		WearDetectionFirst,
		LeakDetectionFirst,
		ErrorPathRepeat,
		CommandLayoutNotRun,
		CommandLayoutErrorPath,
		CommandLayoutAfterMeasureOnly,
		CommandLayoutAfterMeasureAndMatch,
		CommandLayoutCancel,
	}
}
