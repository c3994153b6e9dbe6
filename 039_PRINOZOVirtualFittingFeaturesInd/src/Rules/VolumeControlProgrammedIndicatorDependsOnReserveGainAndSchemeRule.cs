/*
 * In Scheme2, picks the tone style of the given indicator based on whether the volume control
 * feature has any usable upward steps; under any other scheme it leaves the style unchanged. It
 * takes no deserializing flag, so it acts on every call. It does not implement
 * IVolumeControlIndicatorDependsOnVolumeControlFeatureRule, so it cannot be among the rules typed
 * that way.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    /// <summary>
    /// VolumeControlProgrammedIndicatorDependsOnReserveGainAndSchemeRule
    /// </summary>
    public class VolumeControlProgrammedIndicatorDependsOnReserveGainAndSchemeRule {
        /// <summary>
        /// The indicator whose IndicatorStyle Apply sets; this class never enables or disables it.
        /// </summary>
        private readonly IIndicator _indicator;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VolumeControlProgrammedIndicatorDependsOnReserveGainAndSchemeRule"/>
        /// class.
        /// </summary>
        /// <param name="indicator">indicator.</param>
        /// <param name="volumeControlFeature">volume control feature.</param>
        /// <param name="volumeControlSchemeAdjustment">volume control scheme adjustment.</param>
        public VolumeControlProgrammedIndicatorDependsOnReserveGainAndSchemeRule(
            IIndicator indicator,
            IVolumeControlFeature volumeControlFeature,
            IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment)
        {
            _indicator
                = indicator.ThrowIfNull(nameof(indicator));
            _volumeControlFeature
                = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _volumeControlSchemeAdjustment
                = volumeControlSchemeAdjustment.ThrowIfNull(nameof(volumeControlSchemeAdjustment));
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        public void Apply()
        {
            if (_volumeControlSchemeAdjustment.Position == IndicatorVolumeControlScheme.Scheme2)
            {
                var indicatorStyleAdjustment
                    = _indicator.IndicatorStyle;
                // Only exactly zero upward steps selects ToneWithPostCue. For example, 0 gives
                // ToneWithPostCue, while 3, or any other non-zero count, gives Tone.
                if (_volumeControlFeature.NumberOfUsableStepsUpward == 0) {
                    indicatorStyleAdjustment.Position = IndicatorStyle.ToneWithPostCue;
                }
                else {
                    indicatorStyleAdjustment.Position = IndicatorStyle.Tone;
                }
            }
        }
    }
}
