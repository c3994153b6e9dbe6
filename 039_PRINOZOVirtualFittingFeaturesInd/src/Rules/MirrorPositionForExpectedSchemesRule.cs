/*
 * Mirrors a position change to the other side only when each side's volume control scheme
 * adjustment holds its own expected scheme, and never while deserializing. For example, this side
 * might expect Scheme1 and the other side Scheme2. While mirroring, it can suspend one
 * MirrorPositionForSpecificSchemeRule<int> by clearing its CanBeApplied flag. It then restores the
 * flag's earlier value, so that rule's Apply returns early for the duration of this mirroring.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    public class MirrorPositionForExpectedSchemesRule<T> : MirrorPositionRule<T>
    {
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        private readonly IndicatorVolumeControlScheme _expectedScheme;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _otherSideVolumeControlSchemeAdjustment;
        private readonly IndicatorVolumeControlScheme _otherSideExpectedScheme;
        /// <summary>
        /// Optional. When it is null, no other rule is suspended.
        /// </summary>
        private readonly MirrorPositionForSpecificSchemeRule<int> _ruleToIgnore;

        public MirrorPositionForExpectedSchemesRule(IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment, IndicatorVolumeControlScheme expectedScheme, IAdjustment<IndicatorVolumeControlScheme> otherSideVolumeControlSchemeAdjustment, IndicatorVolumeControlScheme otherSideExpectedScheme, MirrorPositionForSpecificSchemeRule<int> ruleToIgnore)
        {
            _volumeControlSchemeAdjustment = volumeControlSchemeAdjustment.ThrowIfNull(nameof(volumeControlSchemeAdjustment));
            _expectedScheme = expectedScheme;
            _otherSideVolumeControlSchemeAdjustment = otherSideVolumeControlSchemeAdjustment.ThrowIfNull(nameof(otherSideVolumeControlSchemeAdjustment));
            _otherSideExpectedScheme = otherSideExpectedScheme;
            _ruleToIgnore = ruleToIgnore;
        }

        public override void Apply(IReadOnlyAdjustment<T> changingAdjustment, PositionChangedEventArgs<T> positionChangeInfo, IAdjustment<T> affectedAdjustment)
        {
            if (positionChangeInfo.IsDeserializing) return;
            // Both sides must match their expected schemes. If either one differs, nothing is
            // mirrored.
            if (_volumeControlSchemeAdjustment.Position != _expectedScheme || _otherSideVolumeControlSchemeAdjustment.Position != _otherSideExpectedScheme) return;

            // Null when there is no rule to suspend. Otherwise it holds the flag as it was before,
            // which may already be false.
            var isRuleEnabled = _ruleToIgnore?.CanBeApplied;
            if (isRuleEnabled.HasValue) _ruleToIgnore.CanBeApplied = false;
            try
            {
                base.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
            }
            finally
            {
                // Restores the saved value instead of forcing true, so a rule that was disabled
                // beforehand stays disabled.
                if (isRuleEnabled.HasValue) _ruleToIgnore.CanBeApplied = isRuleEnabled.Value;
            }
        }
    }
}
