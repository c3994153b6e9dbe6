/*
 * Kinds of wording used for the text of an undo entry.
 */
namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public enum UndoTextTypeOption
	{
		UseBaseText,
		IncreaseDecrease,
		IncreaseDecreaseWithColon,
		EnableDisable,
	}
}
