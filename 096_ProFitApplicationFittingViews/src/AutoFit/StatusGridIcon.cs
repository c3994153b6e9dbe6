/*
 * Icons a status grid cell can show; None means no icon.
 */
namespace ProFit.Application.FittingViews.AutoFit
{
	public enum StatusGridIcon
	{
		None,
		GrayX,
		YellowCheck,
		YellowAlert,
		GreenCheck,
		NeutralCheck
	}
}
