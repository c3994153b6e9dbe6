/*
 * Keeps an int gain-reduction level tied to a bool enabling adjustment. When the bool is false the
 * level is forced to 0, even if the level adjustment is disabled. When the bool is true nothing is
 * touched, so the level stays at 0 until something else sets it. The rule holds no state, so one
 * lazily created Common instance can serve every binding.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    /// <summary>
    ///     SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule
    /// </summary>
    /// <seealso cref="IAdjustmentPositionDependencyRule{TPositionType,Boolean}" />
    public class SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule : IAdjustmentPositionDependencyRule<bool, int>
    {
        /// <summary>
        /// Backing field for the shared Common instance; null until Common is first read.
        /// </summary>
        private static SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule _common;

        /// <summary>
        /// Created on first access through ThreadSafe.LazyInit and then reused, so callers should
        /// not expect a fresh instance per binding.
        /// </summary>
        public static SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule Common => ThreadSafe.LazyInit(ref _common, () => new SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule());

        /// <summary>
        ///     Applies the specified changing adjustment.
        /// </summary>
        /// <param name="changingAdjustment">The changing adjustment.</param>
        /// <param name="positionChangeInfo">The position changed event args.</param>
        /// <param name="affectedAdjustment">The affected adjustment.</param>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var changingAdjustmentReadOnlyObj = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var affectedAdjustmentObj = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            // Only the false case acts; switching back to true does not restore any earlier level.
            if (!changingAdjustmentReadOnlyObj.Position)
            {
                // Writes 0 regardless of the affected adjustment's enabled state.
                affectedAdjustmentObj.SetPositionEvenIfDisabled(0);
            }
        }
    }
}
