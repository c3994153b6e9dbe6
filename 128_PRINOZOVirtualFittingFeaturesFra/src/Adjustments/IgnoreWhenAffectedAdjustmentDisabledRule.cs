/*
 * A rule decorator that runs the wrapped rule only while the affected adjustment reports itself
 * enabled; the changing adjustment and the event args play no part in the decision.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class IgnoreWhenAffectedAdjustmentDisabledRule<TChangingPosition, TAffectedPosition> :
        ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
    {
        public IgnoreWhenAffectedAdjustmentDisabledRule(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule)
            : base(wrappedRule) {}

        protected override bool IsRuleApplicable(IReadOnlyAdjustment<TChangingPosition> changingAdjustment,
                                                 PositionChangedEventArgs<TChangingPosition> positionChangeInfo,
                                                 IAdjustment<TAffectedPosition> affectedAdjustment)
        {
            // A null affected adjustment throws here rather than being treated as not applicable.
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            return affectedAdjustment.Enabled;
        }
    }
}
