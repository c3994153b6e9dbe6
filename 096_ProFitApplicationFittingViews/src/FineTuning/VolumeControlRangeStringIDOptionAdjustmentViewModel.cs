/*
 * Shows integer option choices by string id for volume control range adjustments. A choice is
 * enabled exactly when the base's IsPositionEnabled reports its position as enabled.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FineTuning;

public class VolumeControlRangeStringIDOptionAdjustmentViewModel : StringIDOptionAdjustmentViewModel<int>
{
	public VolumeControlRangeStringIDOptionAdjustmentViewModel(OptionAdjustmentMediator<int> mediator, FittingSide side, IAdjustment<int> adjustment, string adjustmentName, ToolTipSource toolTipSource, Func<IEnumerable<NGIOptionAdjustmentChoice<int>>, IEnumerable<NGIOptionAdjustmentChoice<int>>> sortChoices)
		: base(mediator, side, adjustment, adjustmentName, toolTipSource, sortChoices)
	{
	}

	/// <summary>
	/// Ties choice availability to position availability, so a choice cannot be picked for a
	/// position that is reported as disabled.
	/// </summary>
	protected override bool IsChoiceEnabled(int position)
	{
		return IsPositionEnabled(position);
	}
}
