/*
 * A rule decorator that runs or skips the wrapped rule depending on whether the position change
 * came from deserialization. The constructor flag names the state to skip, and IsRuleApplicable
 * compares it with the event's IsDeserializing.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public class IgnoreBasedOnDeserializationStateRule<TChangingPosition, TAffectedPosition> :
        ConditionallyAppliedAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
    {
        private readonly bool _deserializationStateToIgnore;

        public IgnoreBasedOnDeserializationStateRule(IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> wrappedRule,
                                                     bool deserializationStateToIgnore)
            : base(wrappedRule)
        {
            _deserializationStateToIgnore = deserializationStateToIgnore;
        }

        protected override bool IsRuleApplicable(IReadOnlyAdjustment<TChangingPosition> changingAdjustment,
                                                 PositionChangedEventArgs<TChangingPosition> positionChangeInfo,
                                                 IAdjustment<TAffectedPosition> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            // Example: with the flag true, a change with IsDeserializing true gives true != true,
            // which is false, so the rule is skipped; a normal change gives true and the rule
            // runs.
            return positionChangeInfo.IsDeserializing != _deserializationStateToIgnore;
        }
    }
}
