namespace ProFit.Application.FittingViews.CommonViewModels
{
	public enum FontStyle
	{
		Normal,
		Bold,
		/// <summary>
		/// Gray and bold can combine, as in BoldGray.
		/// </summary>
		Gray,
		BoldGray,
		BigBold,
		BigBoldItalic
	}
}
