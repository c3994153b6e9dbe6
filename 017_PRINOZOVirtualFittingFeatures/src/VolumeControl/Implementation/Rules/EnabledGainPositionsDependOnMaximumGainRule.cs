/*
 * Enables only the gain positions that lie between a minimum and a maximum gain bound, inclusive.
 * A shared abstract base holds the two bound adjustments and does the enabling. One subclass is
 * built with the minimum bound and reacts to maximum changes; the other is built with the maximum
 * bound and reacts to minimum changes. Each Apply stores the changing adjustment as its own bound,
 * then recomputes every gain position's Enabled flag from both bounds.
 */
using System.Linq.Expressions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public abstract class EnabledGainPositionsDependOnGainConstraintsRule
    {
        public EnabledGainPositionsDependOnGainConstraintsRule(IReadOnlyAdjustment<int> gainConstraintAdjustment)
        {
            // The base constructor only null-checks the bound; each subclass stores it in the
            // field matching its role.
            gainConstraintAdjustment.ThrowIfNull(nameof(gainConstraintAdjustment));
        }

        public void UpdateAllowedGainPositions(IAdjustment<int> gainAdjustment)
        {
            // Both bounds must be set before this runs. The bound not supplied at construction is
            // assigned only by Apply, so calling this method first fails the null check.
            _maximumGainAdjustment.ThrowIfNull(nameof(_maximumGainAdjustment));
            _minimumGainAdjustment.ThrowIfNull(nameof(_minimumGainAdjustment));
            gainAdjustment.ThrowIfNull(nameof(gainAdjustment));

            var maximumAllowedGain = _maximumGainAdjustment.Position;
            var minimumAllowedGain = _minimumGainAdjustment.Position;

            foreach (var gainKvp in gainAdjustment.PositionMap.ToOrderedEnumerable())
            {
                // Example: minimum 2 and maximum 5 leave positions 2 to 5 enabled and disable 1
                // and 6. A minimum above the maximum disables every position.
                var gainExpectedToBeEnabled = gainKvp.Key <= maximumAllowedGain && gainKvp.Key >= minimumAllowedGain;
                gainKvp.Value.Enabled = gainExpectedToBeEnabled;
            }
        }

        protected IReadOnlyAdjustment<int> _maximumGainAdjustment;
        protected IReadOnlyAdjustment<int> _minimumGainAdjustment;
    }

    public class EnabledGainPositionsDependOnMaximumGainRule
        : EnabledGainPositionsDependOnGainConstraintsRule,
            IAdjustmentPositionDependencyRule<int, int>
    {
        public EnabledGainPositionsDependOnMaximumGainRule(IReadOnlyAdjustment<int> minimumGainAdjustment) : base(
            minimumGainAdjustment)
        {
            _minimumGainAdjustment = minimumGainAdjustment;
        }

        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            // Each call replaces the stored maximum with the adjustment that just changed, so the
            // bounds always reflect the latest trigger.
            _maximumGainAdjustment = changingAdjustment;
            UpdateAllowedGainPositions(affectedAdjustment);
        }
    }

    public class EnabledGainPositionsDependOnMinimumGainRule
        : EnabledGainPositionsDependOnGainConstraintsRule,
            IAdjustmentPositionDependencyRule<int, int>
    {
        public EnabledGainPositionsDependOnMinimumGainRule(IReadOnlyAdjustment<int> maximumGainAdjustment) : base(
            maximumGainAdjustment)
        {
            _maximumGainAdjustment = maximumGainAdjustment;
        }

        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<int> changingAdjustment,
            PositionChangedEventArgs<int> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            // Mirrors the maximum rule: the changing adjustment becomes the minimum bound before
            // positions are recomputed.
            _minimumGainAdjustment = changingAdjustment;
            UpdateAllowedGainPositions(affectedAdjustment);
        }
    }
}
