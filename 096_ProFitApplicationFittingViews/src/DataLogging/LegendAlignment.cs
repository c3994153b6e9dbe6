/*
 * Horizontal alignment of a data logging legend: left or right.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
	public enum LegendAlignment
	{
		Left,
		Right,
	}
}
