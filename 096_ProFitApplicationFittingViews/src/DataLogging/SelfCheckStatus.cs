namespace ProFit.Application.FittingViews.DataLogging
{
	public enum SelfCheckStatus 
	{
		// One for each  DataLoggingServices.SelfCheck( ) state
		Undefined,
		PerformingToBaseline,
		CheckForDebris,
		RepairRecommended,
	}
}
