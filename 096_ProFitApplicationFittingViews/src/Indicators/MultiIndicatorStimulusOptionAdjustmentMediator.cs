/*
 * Supplies the display text for each choice of a combined indicator stimulus adjustment. A choice
 * position is named by the label keys of every combined indicator whose position map contains it.
 * The exception is a disabled memory-change indicator that has a phrase, which shows a disabled
 * text instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Indicators
{
    public class MultiIndicatorStimulusOptionAdjustmentMediator : OptionAdjustmentMediator<int>
    {
        private readonly IList<Pair<IIndicator>> _indicatorList;

        public MultiIndicatorStimulusOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
                                                              Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos,
                                                              IEventTransactionManager binauralTxManager,
                                                              IList<Pair<IIndicator>> indicatorList)
            : base(applyChangesBinaurally, mediatedAdjustmentInfos, binauralTxManager)
        {
            _indicatorList = indicatorList;
        }

        internal override string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            MultiIndicatorStimulusAdjustment adjustment = (MultiIndicatorStimulusAdjustment)OptionAdjustments[side];

            // Only the first pair is checked, so the list needs at least one entry, and that
            // pair's indicator on this side decides the disabled case.
            IIndicator indicator = _indicatorList[0].GetValue(side);
            if (indicator.IndicatorType == IndicatorEvent.MemoryChange && indicator.IndicatorPhrase != null && !indicator.Enabled.Position)
            {
                return UITranslator.GetString(ProFitStringKeys.IndicatorDisabled);
            }

            // Example: if two combined adjustments both map position 2 to key A and a third maps
            // it to key B, the result is "A / B". When no map contains the position, the join
            // yields an empty string.
            var indicatorNames = adjustment.IndicatorAdjustmentList.Where(x => x.PositionMap.ContainsPosition(i)).Select(x => x.PositionMap[i].LabelStringKey).Distinct();
            return string.Join(" / ", indicatorNames);
        }

        public override bool IgnoreTemporaryNonMatchingChoiceCount()
        {
            return true;
        }
    }
}
