using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// Dependency rule that sets the <see cref="IAdjustment{T}" /> to disable when AT setting is <see cref="Meco.AdaptiveTuningMode.Static" />.
    /// </summary>
    /// <seealso cref="Framework.Adjustments.IAdjustmentPositionDependencyRule{T, bool}" />
    public class AlwaysOnAdaptiveTuningEnabledRule : IAdjustmentPositionDependencyRule<AdaptiveTuningMode, bool>
    {
        /// <summary>
        /// A single shared instance; the rule keeps no per-adjustment state.
        /// </summary>
        private static AlwaysOnAdaptiveTuningEnabledRule _common;

        /// <summary>
        /// Gets the common instance of the rule.
        /// </summary>
        public static AlwaysOnAdaptiveTuningEnabledRule Common => ThreadSafe.LazyInit(ref _common, () => new AlwaysOnAdaptiveTuningEnabledRule());

        /// <summary>
        /// Applies the dependency rule to the affected adjustment.
        /// </summary>
        /// <param name="changingAdjustment">The changing adjustment.</param>
        /// <param name="positionChangeInfo">The position change information.</param>
        /// <param name="affectedAdjustment">The affected adjustment.</param>
        public void Apply(IReadOnlyAdjustment<AdaptiveTuningMode> changingAdjustment, PositionChangedEventArgs<AdaptiveTuningMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            var atModeAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var atEnabledAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Static mode turns adaptive tuning off; any other mode re-enables the adjustment but
            // leaves its position unchanged.
            if (atModeAdjustment.Position == AdaptiveTuningMode.Static)
            {
                // During deserialization the stored position is kept, and the adjustment is only
                // disabled.
                if (positionChangeInfo.IsDeserializing)
                {
                    atEnabledAdjustment.Enabled = false;
                    return;
                }

                // Otherwise the position is forced to false so adaptive tuning is actually off,
                // not just greyed out.
                atEnabledAdjustment.ForcePositionAndDisable(false);
                return;
            }

            atEnabledAdjustment.Enabled = true;
        }
    }
}
