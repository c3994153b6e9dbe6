/*
 * Option view model for a tinnitus volume-control adjustment. It differs from its base only in
 * that a choice is enabled exactly when IsPositionEnabled reports that position as enabled.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
  public class TinnitusVolumeOptionAdjustmentViewModel : OptionAdjustmentViewModel<int>
  {
    public TinnitusVolumeOptionAdjustmentViewModel(OptionAdjustmentMediator<int> mediator,
                                                   FittingSide side,
                                                   IAdjustment<int> adjustment,
                                                   ToolTipSource toolTipSource,
                                                   Func<IEnumerable<NGIOptionAdjustmentChoice<int>>,
                                                      IEnumerable<NGIOptionAdjustmentChoice<int>>> sortChoices) : base(mediator, side, adjustment,
                                                                                                                       toolTipSource, sortChoices, null, true)
    {
    }

    protected override bool IsChoiceEnabled(int position)
    {
      return IsPositionEnabled(position);
    }
  }
}
