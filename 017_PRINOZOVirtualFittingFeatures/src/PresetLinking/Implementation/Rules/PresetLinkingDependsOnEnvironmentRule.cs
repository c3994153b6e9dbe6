/*
 * Decides whether a preset's IsPresetLinked may be used in its current environment and applies
 * that decision to the adjustment. Apply asks IsEnvironmentLinkable, which weighs the environment,
 * the one-way linking flag, the dedicated-music callback, the auto-streaming and custom flags
 * given at construction, and the other side's environment when one is set. An unlinkable
 * environment forces the position to false and disables the adjustment. A linkable one under
 * one-way linking forces true and blocks false. SetOtherSide stores the other side and re-applies
 * at once, while ClearOtherSide forgets it.
 */
namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation.Rules
{
    using global::System;
    using global::PRINOZO.VirtualFitting.ComponentFramework;
    using global::PRINOZO.VirtualFitting.ComponentFramework.Data;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using global::PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using global::PRINOZO.VirtualFitting.Features.Meco;
    using global::PRINOZO.Common.Extensions.System;
    
    public class PresetLinkingDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
    {
        private readonly IReadOnlyAdjustment<bool> _isOnePresetWayLinkingActive;
        private IReadOnlyAdjustment<EnvironmentName> _otherSideEnvironment;
        /// <summary>
        /// A null callback counts as dedicated music being off.
        /// </summary>
        private Func<bool> _isDedicatedMusic;
        private bool _isAutoStreamingPreset;
        private bool _isCustomPresetPreset;
    
        public PresetLinkingDependsOnEnvironmentRule(IReadOnlyAdjustment<bool> isOnePresetWayLinkingActive, Func<bool> isDedicatedMusic = null, bool isAutoStreamingPreset = false, bool isCustomPreset = false)
        {
            _isOnePresetWayLinkingActive = isOnePresetWayLinkingActive.ThrowIfNull(nameof(isOnePresetWayLinkingActive));
            _isDedicatedMusic = isDedicatedMusic;
            _isAutoStreamingPreset = isAutoStreamingPreset;
            _isCustomPresetPreset = isCustomPreset;
        }
        
        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment,
            PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // positionChangeInfo is neither checked nor read, which is why SetOtherSide can pass
            // null for it.
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
    
            var environmentAdjustment = changingAdjustment;
            var isPresetLinking = affectedAdjustment;
            
            // The callback is invoked on every Apply, and the other side's environment is passed
            // as null when no other side is set.
            bool isEnvironmentLinkable = IsEnvironmentLinkable(environmentAdjustment.Position, _isOnePresetWayLinkingActive.Position, _isDedicatedMusic != null && _isDedicatedMusic.Invoke(), _isAutoStreamingPreset, _isCustomPresetPreset, _otherSideEnvironment?.Position);
            if (isEnvironmentLinkable == false && isPresetLinking.Position == true)
            {
                // The false item may have been blocked by one-way linking, so it is re-enabled
                // before the position is moved to it.
                if (isPresetLinking.PositionMap[false].Enabled == false)
                {
                    isPresetLinking.PositionMap[false].Enabled = true;
                }
    
                // The reset happens before Enabled is cleared below, while the adjustment is still
                // enabled.
                isPresetLinking.Position = false;
            }
    
            // Enabled is rewritten on every call, so a previously disabled adjustment comes back
            // as soon as the environment becomes linkable.
            isPresetLinking.Enabled = isEnvironmentLinkable;
    
            // Under one-way linking a linkable preset is always linked: true is set first, then
            // false is blocked so it cannot be chosen.
            if (isEnvironmentLinkable && _isOnePresetWayLinkingActive.Position == true)
            {
                isPresetLinking.Position = true;
                isPresetLinking.PositionMap[false].Enabled = false;
            }
        }
    
        public void SetOtherSide(IReadOnlyAdjustment<EnvironmentName> otherSideEnvironmentAdjustment, IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IAdjustment<bool> isPresetLinkedAdjustment)
        {
            otherSideEnvironmentAdjustment.ThrowIfNull(nameof(otherSideEnvironmentAdjustment));
            _otherSideEnvironment = otherSideEnvironmentAdjustment;
            // Re-applying here lets the stored other side take effect at once instead of waiting
            // for the next environment change.
            Apply(environmentAdjustment, null, isPresetLinkedAdjustment);
        }
        
        public void ClearOtherSide()
        {
            _otherSideEnvironment = null;
        }
    
        /// <summary>
        /// Checks run in order. Dedicated music, a custom preset or the Music environment refuse
        /// linking even without one-way linking, and without one-way linking everything else is
        /// linkable. With one-way linking, auto-streaming presets and telecoil, Streaming,
        /// DirectAudioInput and Disabled environments are refused. Example: with one-way linking
        /// on, an environment of type Automatic and the other side in telecoil gives false; the
        /// same case with no other side gives true.
        /// </summary>
        private static bool IsEnvironmentLinkable(EnvironmentName environment, bool isOneWayLinkingActive, bool isDedicateMusic, bool isAutoStreaming, bool isCustomPreset, EnvironmentName otherSideEnvironment)
        {
            if (isDedicateMusic || isCustomPreset || environment == EnvironmentName.Music)
            {
                return false;
            }

            if (isOneWayLinkingActive == false)
            {
                return true;
            }
            
            if (isAutoStreaming || 
                environment.IsTelecoilEnvironment ||
                environment == EnvironmentName.Streaming ||
                environment == EnvironmentName.DirectAudioInput || 
                environment == EnvironmentName.Disabled)
            {
                return false;
            }
            
            bool isAutoOrOffset = environment.EnvironmentType == EnvironmentType.Automatic || 
                                  environment.EnvironmentType == EnvironmentType.AutomaticOffset;
            // An automatic or offset environment follows the other side: it is linkable only while
            // that side is not in a telecoil environment.
            if (isAutoOrOffset && otherSideEnvironment != null)
            {
                return !otherSideEnvironment.IsTelecoilEnvironment;
            }
            
            return true;
        }

        protected bool Equals(PresetLinkingDependsOnEnvironmentRule other)
        {
            // Equality ignores the callback and both preset flags; only the one-way flag
            // adjustment and the current other-side environment are compared, and the hash code
            // uses the same two references.
            return Equals(_isOnePresetWayLinkingActive, other._isOnePresetWayLinkingActive) && Equals(_otherSideEnvironment, other._otherSideEnvironment);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PresetLinkingDependsOnEnvironmentRule) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _isOnePresetWayLinkingActive?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (_otherSideEnvironment?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
