/*
 * Mirrors a position change only while the volume control scheme adjustment holds the one scheme
 * given at construction. It skips deserialization and any call made while CanBeApplied is false.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    public class MirrorPositionForSpecificSchemeRule<TPosition> : MirrorPositionRule<TPosition>
    {
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        private readonly IndicatorVolumeControlScheme _scheme;

        /// <summary>
        /// Starts as true. It is writable so another rule, such as
        /// MirrorPositionForExpectedSchemesRule, can suspend this one temporarily.
        /// </summary>
        public bool CanBeApplied { get; set; } = true;

        public MirrorPositionForSpecificSchemeRule(IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment, IndicatorVolumeControlScheme scheme)
        {
            _volumeControlSchemeAdjustment = volumeControlSchemeAdjustment.ThrowIfNull(nameof(volumeControlSchemeAdjustment));
            _scheme = scheme;
        }

        public override void Apply(IReadOnlyAdjustment<TPosition> changingAdjustment, PositionChangedEventArgs<TPosition> positionChangeInfo, IAdjustment<TPosition> affectedAdjustment)
        {
            // Checked first, so a suspended rule does nothing whatever the scheme is.
            if (!this.CanBeApplied) return;
            if (positionChangeInfo.IsDeserializing) return;
            if (_volumeControlSchemeAdjustment.Position != _scheme) return;
            base.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
        }
    }
}
