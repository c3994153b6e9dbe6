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
		Warning = 3
	}
}
