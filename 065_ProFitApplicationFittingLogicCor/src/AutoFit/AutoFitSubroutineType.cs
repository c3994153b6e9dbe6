/*
 * Stages of an AutoFit run, valued 0 to 3, where the second group are equal-valued synonyms.
 */
namespace ProFit.Application.FittingLogicCore.AutoFit
{
    public enum AutoFitSubroutineType
	{
		Idle,
		FbcStimulusRunning,
		Measuring,
		TargetMatching,

		// 065: the AutoFit implementation's names
		None = Idle,
		Calibrate = FbcStimulusRunning,
		Measure = Measuring,
		TargetMatch = TargetMatching,
	}
}
