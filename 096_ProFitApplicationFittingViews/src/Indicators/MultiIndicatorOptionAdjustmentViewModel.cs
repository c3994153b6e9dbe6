/*
 * Option view model for an integer indicator-stimulus adjustment whose list of selectable
 * positions can change while it is shown. The constructor subscribes to the adjustment's
 * position-list event, and each change makes the model re-query its available choices. Dispose
 * removes that subscription before the base class is disposed.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Indicators
{
    public class MultiIndicatorOptionAdjustmentViewModel : OptionAdjustmentViewModel<int>
    {
        private IndicatorStimulusAdjustment StimulusAdjustment
        {
            // The cast throws InvalidCastException unless the adjustment given to the base
            // constructor is an IndicatorStimulusAdjustment.
            get { return (IndicatorStimulusAdjustment)OptionAdjustment; }
        }

        public MultiIndicatorOptionAdjustmentViewModel(OptionAdjustmentMediator<int> mediator,
                                                       FittingSide side,
                                                       IAdjustment<int> adjustment,
                                                       ToolTipSource toolTipSource,
                                                       Func<IEnumerable<NGIOptionAdjustmentChoice<int>>, IEnumerable<NGIOptionAdjustmentChoice<int>>> sortChoices)
        : base(mediator, side, adjustment, toolTipSource, sortChoices)
        {
            // OptionAdjustment can be read here because the base constructor runs before this
            // body.
            StimulusAdjustment.PositionListChanged += StimulusAdjustmentOnPositionListChanged;
        }

        public override void Dispose()
        {
            StimulusAdjustment.PositionListChanged -= StimulusAdjustmentOnPositionListChanged;

            base.Dispose();
        }

        private void StimulusAdjustmentOnPositionListChanged(object sender, EventArgs eventArgs)
        {
            RefreshAvailableChoices(false);
        }
    }
}
