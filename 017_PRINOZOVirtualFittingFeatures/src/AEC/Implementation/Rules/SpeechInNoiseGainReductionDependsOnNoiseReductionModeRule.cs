using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    /// <summary>
    ///     Sets the speech in noise gain reduction to zero when the noise reduction mode is off.
    /// </summary>
    /// <seealso cref="IAdjustmentPositionDependencyRule{TPositionType,TAffectedPositionType}" />
    public class SpeechInNoiseGainReductionDependsOnNoiseReductionModeRule : IAdjustmentPositionDependencyRule<NoiseReductionMode, int>
    {
        /// <summary>
        /// Shared instance; the rule keeps no state, so one object can serve every adjustment it is
        /// attached to.
        /// </summary>
        private static SpeechInNoiseGainReductionDependsOnNoiseReductionModeRule _common;

        public static SpeechInNoiseGainReductionDependsOnNoiseReductionModeRule Common => ThreadSafe.LazyInit(ref _common, () => new SpeechInNoiseGainReductionDependsOnNoiseReductionModeRule());

        /// <summary>
        ///     Applies the specified changing adjustment.
        /// </summary>
        /// <param name="changingAdjustment">The changing adjustment.</param>
        /// <param name="positionChangeInfo">The position changed event args.</param>
        /// <param name="affectedAdjustment">The affected adjustment.</param>
        public void Apply(IReadOnlyAdjustment<NoiseReductionMode> changingAdjustment, PositionChangedEventArgs<NoiseReductionMode> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var changingAdjustmentReadOnlyObj = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var affectedAdjustmentObj = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            // Only the Off mode forces a value; switching to any other mode leaves the current
            // level as it is rather than restoring an earlier one.
            if (changingAdjustmentReadOnlyObj.Position == NoiseReductionMode.Off)
            {
                // Uses the even-if-disabled setter so the level reaches zero even when the
                // adjustment is currently disabled.
                affectedAdjustmentObj.SetPositionEvenIfDisabled(0);
            }
        }
    }
}
