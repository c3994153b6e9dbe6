/*
 * Re-evaluates a preset's IsPresetLinked whenever the one-way linking flag changes. Apply first
 * re-runs the wrapped environment rule against the current environment, so Enabled reflects the
 * new flag value. Then, only while the adjustment is enabled, it either pins the adjustment to
 * true with the false position blocked, or unblocks false and resets to it.
 */
namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation.Rules
{
    using global::System;
    using global::PRINOZO.VirtualFitting.ComponentFramework.Data;
    using global::PRINOZO.VirtualFitting.Features.Framework;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using global::PRINOZO.Common.Extensions.System;
    
    /// <summary>
    /// Preset linking behavior is disabled if telecoil, streaming or direct source
    /// </summary>
    public class OneWayPresetLinkingRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentAdjustment;
        private readonly IAdjustmentPositionDependencyRule<EnvironmentName, bool> _environmentAffectsPresetLinkingRule;
        
        public OneWayPresetLinkingRule(IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IAdjustmentPositionDependencyRule<EnvironmentName, bool> environmentAffectsPresetLinkingRule)
        {
            environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
            environmentAffectsPresetLinkingRule.ThrowIfNull(nameof(environmentAffectsPresetLinkingRule));
            _environmentAdjustment = environmentAdjustment;
            _environmentAffectsPresetLinkingRule = environmentAffectsPresetLinkingRule;
        }
        
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            
            var isOneWayLinkingActive = changingAdjustment;
            var isPresetLinked = affectedAdjustment;
    
            // Old and new positions are both the current environment, which emulates a no-op
            // environment change so the environment rule recomputes Enabled with the flag's new
            // value.
            _environmentAffectsPresetLinkingRule.Apply(_environmentAdjustment, new PositionChangedEventArgs<EnvironmentName>(_environmentAdjustment.Position, _environmentAdjustment.Position), isPresetLinked);
               
            // Example: when the flag turns on in a linkable environment, the preset becomes linked
            // and cannot be set back to false; when it turns off, the preset is unlinked and false
            // is selectable again. A disabled adjustment is left as the environment rule set it.
            if (isOneWayLinkingActive.Position && isPresetLinked.Enabled)
            {
                isPresetLinked.Position = true;
                isPresetLinked.PositionMap[false].Enabled = false;
            }
            else if (isPresetLinked.Enabled)
            {
                // The false item is enabled before it is selected, the reverse of the order in the
                // branch above.
                isPresetLinked.PositionMap[false].Enabled = true;
                isPresetLinked.Position = false;
            }
        }

        protected bool Equals(OneWayPresetLinkingRule other)
        {
            // Equality uses only the two wrapped references, so two rules built over the same
            // environment adjustment and environment rule compare equal.
            return Equals(_environmentAdjustment, other._environmentAdjustment) && Equals(_environmentAffectsPresetLinkingRule, other._environmentAffectsPresetLinkingRule);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((OneWayPresetLinkingRule) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _environmentAdjustment?.GetHashCode() ?? 0;
                // The hash combines as (h1 * 397) ^ h2 inside unchecked, so overflow wraps instead
                // of throwing; a null member contributes 0.
                hashCode = (hashCode * 397) ^ (_environmentAffectsPresetLinkingRule?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
