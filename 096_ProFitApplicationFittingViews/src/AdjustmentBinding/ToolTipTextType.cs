/*
 * Kinds of wording used when building an adjustment's tooltip text.
 */
namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public enum ToolTipTextType
	{
		IncreaseDecrease,
		EnableDisable,
		Adjust,
	}
}
