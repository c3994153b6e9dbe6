namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemToolErrorType
	{
		General,
		/// <summary>
		/// MaxLevelExceeded is kept apart from General and Critical errors.
		/// </summary>
		MaxLevelExceeded,
		Critical,
		// 096 AutoRealEar: the calibration's warning is the non-critical error
		Warning = General
	}
}
