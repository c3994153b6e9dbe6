using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    /// <summary>
    /// Recomputes Maximum Gain when the Digital Volume Control range changes, centring the range on
    /// the current Gain.
    /// </summary>
    public class MaximumGainDependsOnDigitalVolumeControlRangeRule : MaximumGainCalculatingRule, IAdjustmentPositionDependencyRule<int, int>
    {
        #region Public Methods

        /// <summary>
        /// When applied, sets the Maximum Gain based on the value of the selected Digital Volume Control range.
        /// </summary>
        /// <param name="changingAdjustment">The changing adjustment (Digital Volume Control Range).</param>
        /// <param name="positionChangeInfo">Information related to the change.</param>
        /// <param name="affectedAdjustment">The Adjustment be affected</param>
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IReadOnlyAdjustment<int> fromDigitalVolumeControlRange = changingAdjustment;
            IAdjustment<int> toMaximumGain = affectedAdjustment;

            int currentRange = fromDigitalVolumeControlRange.Position;

            // The gain adjustment stored here is used, not the changing one, which is the range.
            int newMaxGain = GetNewMaximumGain(currentRange, toMaximumGain, _gainAdjustment);

            toMaximumGain.Position = newMaxGain;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// When applied, sets the Maximum Gain based on the value of the selected Digital Volume Control range.
        /// </summary>
        /// <param name="gainAdjustment">The position of the Gain Adjustment.</param>
        public MaximumGainDependsOnDigitalVolumeControlRangeRule(IReadOnlyAdjustment<int> gainAdjustment, bool requiresEqualNumberOfStepsUpAndDown)
            : base(requiresEqualNumberOfStepsUpAndDown)
        {
            gainAdjustment.ThrowIfNull(nameof(gainAdjustment));
            _gainAdjustment = gainAdjustment;
        }

        #endregion

        #region Private Members

        private IReadOnlyAdjustment<int> _gainAdjustment;

        #endregion
    }
}
