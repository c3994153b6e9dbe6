using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    /// <summary>
    /// Sets the volume control range from the gap between the new maximum gain and the minimum
    /// gain, capped at the last map position.
    /// </summary>
    public class InitialDigitalVolumeControlRangeDependsOnGainContstraintsRule : IAdjustmentPositionDependencyRule<int,int>
    {
        #region Public Methods
        
        /// <summary>
        /// Used to select the digital volume control range when determining the max and min gain values.
        /// </summary>
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            IAdjustment<int> currentRange = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            int newGainMaxPosition = changingAdjustment.ThrowIfNull(nameof(changingAdjustment)).Position;
            int minimumGain = _minimumGainAdjustment.Position;
            // Example: maximum 30, minimum 10 gives range 20.
            int maximumRange = newGainMaxPosition - minimumGain;

            if (_hasFixedNumberOfStepsUpAndDown)
            {
                int currentGain = _gainAdjustment.Position;
                int maximumUpRange = newGainMaxPosition - currentGain;
                int maximumDownRange = currentGain - minimumGain;

                //We need to pick the larger of the two ranges and
                //use twice the largest range, hence the below swap of
                //maximumRange value.
                maximumRange = Math.Max(maximumUpRange, maximumDownRange) * 2;
            }

            // Last() throws on an empty position map.
            int endOfRangeLimit = currentRange.PositionMap.OrderedPositions.Last();
            currentRange.Position = maximumRange.LimitByUpperBound(endOfRangeLimit);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used to select the digital volume control range when determining the max and min gain values.
        /// </summary>
        /// <param name="minimumGainAdjustment">The minimum gain.</param>
        /// <param name="hasFixedNumberOfStepsUpAndDown">hasVCVariableRange - The Variable Range false value (OmedStatus::VarRangeControl) determines whether the range between the maximum gain and the minimum gain is constant or not.  It is always best to hold true.</param>
        /// <param name="gainAdjustment">The Gain Adjustment.</param>
        public InitialDigitalVolumeControlRangeDependsOnGainContstraintsRule(
            IReadOnlyAdjustment<int> minimumGainAdjustment,
            bool hasFixedNumberOfStepsUpAndDown,
            IReadOnlyAdjustment<int> gainAdjustment)
        {
            _minimumGainAdjustment = minimumGainAdjustment.ThrowIfNull(nameof(minimumGainAdjustment));
            _hasFixedNumberOfStepsUpAndDown = hasFixedNumberOfStepsUpAndDown;
            _gainAdjustment = gainAdjustment.ThrowIfNull(nameof(gainAdjustment));
        }

        #endregion


        #region Private Members

        private readonly bool _hasFixedNumberOfStepsUpAndDown;
        private readonly IReadOnlyAdjustment<int> _minimumGainAdjustment;
        private readonly IReadOnlyAdjustment<int> _gainAdjustment;

        #endregion
    }
}
