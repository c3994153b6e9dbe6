/*
 * Sets whether the given indicator is enabled and, under Scheme2, gives it the Scheme2 style.
 * Apply combines the user-control gate with the number of usable downward steps reported by the
 * volume control feature. It writes the result through SetEnabledAdjustmentPositionAndState on
 * every call that is not deserializing.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    /// <summary>
    /// VolumeControlMinIndicatorDependsOnAttenuationLimitAndSchemeRule
    /// </summary>
    public class VolumeControlMinIndicatorDependsOnAttenuationLimitAndSchemeRule
        : IVolumeControlIndicatorDependsOnVolumeControlFeatureRule {
        private readonly IIndicator _indicator;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        /// <summary>
        /// Optional; when null, the gate counts as allowing the indicator to be enabled.
        /// </summary>
        private readonly EnableUserControlIndicatorsRule _enableUserControlIndicatorsRule;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VolumeControlMinIndicatorDependsOnAttenuationLimitAndSchemeRule"/>
        /// class.
        /// </summary>
        /// <param name="indicator">indicator.</param>
        /// <param name="volumeControlFeature">volume control feature.</param>
        /// <param name="volumeControlSchemeAdjustment">volume control scheme adjustment.</param>
        /// <param name="enableUserControlIndicatorsRule">indicateUserControlRule.</param>
        public VolumeControlMinIndicatorDependsOnAttenuationLimitAndSchemeRule(
            IIndicator indicator,
            IVolumeControlFeature volumeControlFeature,
            IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment,
            EnableUserControlIndicatorsRule enableUserControlIndicatorsRule)
        {
            _indicator
                = indicator.ThrowIfNull(nameof(indicator));
            _volumeControlFeature
                = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _volumeControlSchemeAdjustment
                = volumeControlSchemeAdjustment.ThrowIfNull(nameof(volumeControlSchemeAdjustment));
            _enableUserControlIndicatorsRule
                = enableUserControlIndicatorsRule;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="isDeserializing">
        /// Indicates if the calling operation is
        /// deserializing
        /// </param>
        public void Apply(bool isDeserializing)
        {
            // Skipped while deserializing, so the indicator's enabled state and style are left
            // unchanged.
            if (isDeserializing)
            {
                return;
            }

            var isScheme2
                = _volumeControlSchemeAdjustment.Position == IndicatorVolumeControlScheme.Scheme2;
            var attenuationStepsDownward
                = _volumeControlFeature.NumberOfUsableStepsDownward;

            if (isScheme2)
            {
                // The style is set whenever Scheme2 is active, even if the indicator ends up
                // disabled below.
                _indicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
            }

            // Outside Scheme2 only the gate matters; in Scheme2, more than one downward step is
            // also required. Example: Scheme2 with NumberOfUsableStepsDownward 1 gives false, and
            // with 2 gives true if the gate allows it.
            var enabled = (_enableUserControlIndicatorsRule?.CanEnableVolumeControlIndicators() ?? true)
                && (!isScheme2 || attenuationStepsDownward > 1);

            _indicator.SetEnabledAdjustmentPositionAndState(enabled, false);
        }
    }
}
