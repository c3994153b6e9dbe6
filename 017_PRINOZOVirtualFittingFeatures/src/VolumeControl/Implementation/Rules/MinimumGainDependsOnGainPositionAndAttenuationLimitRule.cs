/*
 * Sets Minimum Gain to the sum of the changing adjustment's position and a second, injected
 * adjustment's position. The sum is raised to at least the lowest enabled position of the Minimum
 * Gain map. The injected adjustment is read on each Apply, so its latest position is used.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class MinimumGainDependsOnGainPositionAndAttenuationLimitRule : IAdjustmentPositionDependencyRule<int,int>
    {
        #region Public Methods

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> fromGainBehavior = changingAdjustment;
            IAdjustment<int> minimumGain = affectedAdjustment;

            // Example: an injected position of -20 and a changing position of 35 give 15.
            int newGain = _attenuationLimitOrGainAdjustment.Position + fromGainBehavior.Position;
            int minPositionInMap = minimumGain.PositionMap.FindMinEnabledPosition();
            // Only a lower bound is applied. With a lowest enabled position of 18, the 15 above
            // becomes 18.
            newGain = Math.Max(newGain, minPositionInMap);

            minimumGain.Position = newGain;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// A null injected adjustment fails here rather than on Apply.
        /// </summary>
        public MinimumGainDependsOnGainPositionAndAttenuationLimitRule(IReadOnlyAdjustment<int> attenuationLimitOrGainAdjustment)
        {
            attenuationLimitOrGainAdjustment.ThrowIfNull(nameof(attenuationLimitOrGainAdjustment));

            _attenuationLimitOrGainAdjustment = attenuationLimitOrGainAdjustment;
        }

        #endregion

        #region Private Members

        private readonly IReadOnlyAdjustment<int> _attenuationLimitOrGainAdjustment;

        #endregion
    }
}
