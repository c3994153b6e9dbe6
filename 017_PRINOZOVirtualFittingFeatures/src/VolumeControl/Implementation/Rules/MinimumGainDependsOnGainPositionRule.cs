/*
 * Recomputes the minimum gain whenever the gain adjustment moves. It passes the current range and
 * the gain adjustment to the inherited MinimumGainCalculatingRule.GetNewMinimumGain and writes the
 * result to the minimum gain adjustment's position.
 */
using PRINOZO.Common.Extensions.System;
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class MinimumGainDependsOnGainPositionRule : MinimumGainCalculatingRule, IAdjustmentPositionDependencyRule<int, int>
    {
        /// <summary>
        /// Kept as a delegate and called on every Apply, so each gain change uses the range in
        /// effect at that moment.
        /// </summary>
        private readonly Func<int> _getCurrentRange;

        public MinimumGainDependsOnGainPositionRule(Func<int> getCurrentRange, bool requiresEqualNumberOfStepsUpAndDown) 
            : base(requiresEqualNumberOfStepsUpAndDown)
        {
            // The flag for equal steps up and down is handed straight to the base calculator; only
            // the range source is kept here.
            _getCurrentRange = getCurrentRange.ThrowIfNull(nameof(getCurrentRange));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var gainAdjustment = changingAdjustment;
            var gainMinimumAdjustment = affectedAdjustment;

            var newPosition = GetNewMinimumGain(_getCurrentRange(), gainAdjustment);

            gainMinimumAdjustment.Position = newPosition;
        }
    }
}
