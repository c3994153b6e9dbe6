/*
 * Coordinates the per-side selected value and preview state of an adjustment. T is contravariant.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IAdjustmentMediator<in T>
	{
		void SetIsSelected(FittingSide side, T value);
		void SetIsPreviewed(FittingSide side, bool value);
		bool IsPreviewed(FittingSide side);
	}
}
