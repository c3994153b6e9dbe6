using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> : IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
    {
        private readonly IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> _wrappedRule;
        private readonly AdjustmentPositionDependencyRulePredicate _predicate;

        protected ConditionallyAppliedAdjustmentPositionDependencyRule(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule)
        {
            wrappedRule.ThrowIfNull(nameof(wrappedRule));
            _wrappedRule = wrappedRule;
            _predicate = IsRuleApplicable;
        }

        private ConditionallyAppliedAdjustmentPositionDependencyRule(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule,
            AdjustmentPositionDependencyRulePredicate predicate) : this(wrappedRule)
        {
            predicate.ThrowIfNull(nameof(predicate));
            _predicate = predicate;
        }

        public void Apply(IReadOnlyAdjustment<TChangingPosition> changingAdjustment, PositionChangedEventArgs<TChangingPosition> positionChangeInfo,
            IAdjustment<TAffectedPosition> affectedAdjustment)
        {
            if (!_predicate(changingAdjustment, positionChangeInfo, affectedAdjustment))
            {
                return;
            }

            _wrappedRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
        }

        protected virtual bool IsRuleApplicable(IReadOnlyAdjustment<TChangingPosition> changingAdjustment, PositionChangedEventArgs<TChangingPosition> positionChangeInfo,
            IAdjustment<TAffectedPosition> affectedAdjustment)
        {
            return true;
        }

        public static ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> Create(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule,
            AdjustmentPositionDependencyRulePredicate predicate)
        {
            return new ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>(wrappedRule, predicate);
        }

        public static ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> Create(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule, Func<bool> predicate)
        {
            return Create(wrappedRule, (changingAdjustment, posChangeInfo, affectedAdjustment) =>
            {
                return predicate();
            });
        }

        public delegate bool AdjustmentPositionDependencyRulePredicate(
            IReadOnlyAdjustment<TChangingPosition> changingAdjustment,
            PositionChangedEventArgs<TChangingPosition> positionChangeInfo, IAdjustment<TAffectedPosition> affectedAdjustment);
    }
}
