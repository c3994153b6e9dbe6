/*
 * Shared base for the maximum-gain rules. GetNewMaximumGain centres a window of the given range on
 * the current Gain and returns the top of that window, capped at the last position of the
 * maximum-gain map.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public abstract class MaximumGainCalculatingRule
    {
        #region Methods

        public int GetNewMaximumGain(
            int currentRange,
            IAdjustment<int> maxGainAdjustment,
            IReadOnlyAdjustment<int> gainAdjustment)
        {
            int currentGain = gainAdjustment.Position;
            int gainMinPosition = gainAdjustment.PositionMap.OrderedPositions.First();

            //Half, rounded downwards.
            int upwardRange = currentRange / 2;

            int newMaxGain = currentGain + upwardRange;
            // Unless equal steps are required, a window whose bottom would fall below Gain's first
            // position is shifted up to start there. Example: gain 2, range 10, first position 0
            // gives 2 + 5 = 7; 7 - 10 < 0, so the result is 0 + 10 = 10.
            if (newMaxGain - currentRange < gainMinPosition && !_requiresEqualNumberOfStepsUpAndDown)
            {
                newMaxGain = gainMinPosition + currentRange;
            }

            int maxPositionInMap = maxGainAdjustment.PositionMap.OrderedPositions.Last();
            // Only an upper cap is applied here; no lower bound is enforced on the result.
            newMaxGain = newMaxGain.LimitByUpperBound(maxPositionInMap);

            return newMaxGain;
        }

        #endregion


        #region Constructors

        public MaximumGainCalculatingRule(bool requiresEqualNumberOfStepsUpAndDown)
        {
            _requiresEqualNumberOfStepsUpAndDown = requiresEqualNumberOfStepsUpAndDown;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Set per instance by the constructor.
        /// </summary>
        private readonly bool _requiresEqualNumberOfStepsUpAndDown;

        #endregion
    }
}
