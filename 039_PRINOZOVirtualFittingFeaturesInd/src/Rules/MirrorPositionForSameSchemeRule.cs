/*
 * Mirrors a position change only when both sides use the same volume control scheme and the target
 * adjustment is enabled, and never while deserializing. Suppression of mirrored changes is handled
 * by the base rule through the suppressor passed in.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

    public class MirrorPositionForSameSchemeRule<T> : MirrorPositionRule<T>
    {
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _otherSideVolumeControlSchemeAdjustment;

        public MirrorPositionForSameSchemeRule(IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment, IAdjustment<IndicatorVolumeControlScheme> otherSideVolumeControlSchemeAdjustment, IMirrorChangesSuppressor mirrorChangesSuppressor) : base(mirrorChangesSuppressor)
        {
            // Unlike the other scheme rules, these are not null-checked. Apply tolerates nulls by
            // skipping the scheme comparison.
            _volumeControlSchemeAdjustment = volumeControlSchemeAdjustment;
            _otherSideVolumeControlSchemeAdjustment = otherSideVolumeControlSchemeAdjustment;
        }

        public override void Apply(IReadOnlyAdjustment<T> changingAdjustment, PositionChangedEventArgs<T> positionChangeInfo, IAdjustment<T> affectedAdjustment)
        {
            if (positionChangeInfo.IsDeserializing) return;
            // A disabled target adjustment never receives a mirrored position.
            if (!affectedAdjustment.Enabled) return;
            // If either scheme adjustment is null, the comparison is skipped and mirroring
            // proceeds. If both are present, Scheme1 against Scheme2 stops it.
            if (_volumeControlSchemeAdjustment != null && _otherSideVolumeControlSchemeAdjustment != null && _volumeControlSchemeAdjustment.Position != _otherSideVolumeControlSchemeAdjustment.Position) return;
            base.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
        }
    }
}
