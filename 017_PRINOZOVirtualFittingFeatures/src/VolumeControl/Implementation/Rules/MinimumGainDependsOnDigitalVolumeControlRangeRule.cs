/*
 * Recomputes Minimum Gain whenever the Digital Volume Control range changes. It passes the new
 * range position and an injected Gain adjustment to the shared GetNewMinimumGain calculation, then
 * writes the result to the affected adjustment.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class MinimumGainDependsOnDigitalVolumeControlRangeRule : MinimumGainCalculatingRule, IAdjustmentPositionDependencyRule<int, int>
    {
        #region Public Methods

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> fromDigitalVolumeControlRange = changingAdjustment;
            IAdjustment<int> toMinimumGain = affectedAdjustment;

            int currentRange = fromDigitalVolumeControlRange.Position;

            // Gain's position is read at Apply time. Example: Gain at 10, range 6 and a Gain map
            // reaching well above 13 give 10 - 3 = 7 before clamping.
            int newMinGain = GetNewMinimumGain(currentRange, _gainAdjustment);

            toMinimumGain.Position = newMinGain;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// When applied, sets the Minimum Gain based on the value of Gain and the Digital Volume Control range.
        /// </summary>
        /// <param name="gainAdjustment">The Gain Adjustment.</param>
        public MinimumGainDependsOnDigitalVolumeControlRangeRule(IReadOnlyAdjustment<int> gainAdjustment, bool requiresEqualNumberOfStepsUpAndDown)
            : base(requiresEqualNumberOfStepsUpAndDown)
        {
            // The Gain adjustment is fixed for the rule's lifetime; only its position and its map
            // are read.
            _gainAdjustment = gainAdjustment.ThrowIfNull(nameof(gainAdjustment));
        }

        #endregion

        #region Private Members

        private IReadOnlyAdjustment<int> _gainAdjustment;
        
        #endregion
    }
}
