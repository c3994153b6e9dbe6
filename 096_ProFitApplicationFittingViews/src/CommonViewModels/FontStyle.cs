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
		BigBoldItalic,
		// 096 DeviceUpdate: the italic lines of a side the tier update leaves out (next number)
		Italic
	}
}
