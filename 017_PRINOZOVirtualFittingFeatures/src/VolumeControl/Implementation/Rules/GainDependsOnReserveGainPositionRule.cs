/*
 * Recomputes Gain when the changing adjustment moves, reading its new position as a maximum gain.
 * Gain becomes the highest enabled Gain position minus that value plus an optional reserve. When a
 * reserve adjustment is supplied, the constructor builds a mirror rule for it, and Apply runs that
 * rule on the reserve before reading the reserve's position.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class GainDependsOnReserveGainPositionRule : IAdjustmentPositionDependencyRule<int, int>
    {
        #region Public Methods

        public void Apply(
            IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            IAdjustment<int> gainAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (_dynamicReserveGainAdjustment != null)
            {
                var dynamicReserveGainAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
                // This must run before the reserve position is read below, so that the Gain
                // calculation sees the reserve as updated by this change.
                _mirrorPositionWithFallbackRule.Apply(dynamicReserveGainAdjustment, positionChangeInfo, _dynamicReserveGainAdjustment);
            }

            //Use DynamicReserveGain Adjustment if it is not null, otherwise act like it has position 0
            int dynamicReserveGainPosition = _dynamicReserveGainAdjustment?.Position ?? 0;

            int maxPossiblePosition = gainAdjustment.PositionMap.FindMaxEnabledPosition();
            int minPossiblePosition = gainAdjustment.PositionMap.FindMinEnabledPosition();

            int maxGainAdjustment = positionChangeInfo.NewPosition;

            // Example: a highest enabled Gain of 40, a new position of 30 and a reserve of 5 give
            // 40 - 30 + 5 = 15.
            int newGainPosition = maxPossiblePosition - maxGainAdjustment + dynamicReserveGainPosition;

            if (newGainPosition < minPossiblePosition)
            {
                //This is a strange situation where the Max Gain and Dynamic Reserve Gain are set such that
                //Gain should be out of range. In this case, we displace the Dynamic Reserve Gain instead.
                gainAdjustment.Position = minPossiblePosition;
                // The minimum is read again after Gain is moved to it, so any change to enabled
                // positions caused by that write is picked up. The final Gain is the larger of the
                // computed value and this minimum.
                minPossiblePosition = gainAdjustment.PositionMap.FindMinEnabledPosition();
                gainAdjustment.Position = Math.Max(newGainPosition, minPossiblePosition);
            }
            else
            {
                gainAdjustment.Position = newGainPosition;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A null reserve is allowed. No mirror rule is built, and Apply uses 0 as the reserve
        /// position.
        /// </summary>
        public GainDependsOnReserveGainPositionRule(IAdjustment<int> dynamicReserveGainAdjustment)
        {
            _dynamicReserveGainAdjustment = dynamicReserveGainAdjustment;

            if (_dynamicReserveGainAdjustment != null)
            {
                //Calculate the maximum fallback position for Dynamic Reserve Gain
                int maxFallbackPosition = _dynamicReserveGainAdjustment.PositionMap.FindMaxEnabledPosition();

                _mirrorPositionWithFallbackRule = new MirrorPositionWithFallbackRule<int>(maxFallbackPosition);
            }
        }

        #endregion

        #region Private Members

        private readonly IAdjustment<int> _dynamicReserveGainAdjustment;
        private readonly MirrorPositionWithFallbackRule<int> _mirrorPositionWithFallbackRule;

        #endregion
    }
}
