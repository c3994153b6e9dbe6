namespace ProFit.Application.FittingLogicCore.AutoFit
{
    /// <summary>
    /// Subroutine that AutoFit is currently running.
    /// </summary>
    public enum AutoFitSubroutineType
	{
		Idle,
		FbcStimulusRunning,
		Measuring,
		TargetMatching,
	}
}
