/*
 * Extension methods that wrap an existing position dependency rule in a conditional decorator, so
 * the wrapped rule runs only in some situations. Calls can be chained, and each one adds another
 * condition.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class AdjustmentPositionDependencyRuleExtensions
    {
        /// <summary>
        /// Skips the wrapped rule for any change whose event args have IsDeserializing set.
        /// </summary>
        public static IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
            IgnoreWhenDeserializing<TChangingPosition, TAffectedPosition>(this IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> rule) =>
            new IgnoreBasedOnDeserializationStateRule<TChangingPosition, TAffectedPosition>(rule, true);

        /// <summary>
        /// The inverse of the method above: the wrapped rule runs only for deserializing changes.
        /// </summary>
        public static IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
            IgnoreWhenNotDeserializing<TChangingPosition, TAffectedPosition>(this IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> rule) =>
            new IgnoreBasedOnDeserializationStateRule<TChangingPosition, TAffectedPosition>(rule, false);

        /// <summary>
        /// Skips the wrapped rule while the affected adjustment is disabled.
        /// </summary>
        public static IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition>
            IgnoreWhenAffectedAdjustmentDisabled<TChangingPosition, TAffectedPosition>(
            this IAdjustmentPositionDependencyRule<TChangingPosition, TAffectedPosition> rule) =>
            new IgnoreWhenAffectedAdjustmentDisabledRule<TChangingPosition, TAffectedPosition>(rule);
    }
}
