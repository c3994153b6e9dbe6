/*
 * Chooses per-choice tooltips or one base tooltip for every choice.
 */
namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public enum ToolTipSource
	{
		Default,
		UseBaseTooltipForAllChoices,
	}
}
