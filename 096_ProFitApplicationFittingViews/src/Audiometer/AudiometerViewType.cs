/*
 * Selects which audiometer data the view shows: thresholds or UCL.
 */
namespace ProFit.Application.FittingViews.Audiometer
{
	public enum AudiometerViewType
	{
		Threshold,
		UCL
	}
}
