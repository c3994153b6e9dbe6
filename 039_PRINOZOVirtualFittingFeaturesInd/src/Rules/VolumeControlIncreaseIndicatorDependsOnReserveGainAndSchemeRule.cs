namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    /// <summary>
    /// VolumeControlIncreaseIndicatorDependsOnReserveGainAndSchemeRule
    /// </summary>
    public class VolumeControlIncreaseIndicatorDependsOnReserveGainAndSchemeRule
        : IVolumeControlIndicatorDependsOnVolumeControlFeatureRule {
        /// <summary>
        /// Rule for the VCIncrease indicator. It is enabled only in Scheme2 with at least one
        /// usable upward step.
        /// </summary>
        private readonly IIndicator _indicator;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        private readonly EnableUserControlIndicatorsRule _enableUserControlIndicatorsRule;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VolumeControlIncreaseIndicatorDependsOnReserveGainAndSchemeRule"/>
        /// class.
        /// </summary>
        /// <param name="indicator">indicator.</param>
        /// <param name="volumeControlFeature">volume control feature.</param>
        /// <param name="volumeControlSchemeAdjustment">volume control scheme adjustment.</param>
        /// <param name="enableUserControlIndicatorsRule">indicateUserControlRule.</param>
        public VolumeControlIncreaseIndicatorDependsOnReserveGainAndSchemeRule(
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
            // Not null-checked. A null rule is treated as permission to enable the indicator.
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
            // Enable state is restored from saved data during deserialization, so it is not
            // recomputed here.
            if (isDeserializing)
            {
                return;
            }
            //Necessary for indicator to only show the implecations of the volume control for dynamic reserve gain,
            //static reserve gain of zero or less behavior is handled by either enable/disabling VCMax, VCProgrammed and VCMin
            //or by the correlating internal "PrivateVCMax/VCProgrammed/VCMin" because of custom hidden indicator logic.
            var enabled = (_enableUserControlIndicatorsRule?.CanEnableVolumeControlIndicators() ?? true)
                && _volumeControlSchemeAdjustment.Position == IndicatorVolumeControlScheme.Scheme2
                && _volumeControlFeature.NumberOfUsableStepsUpward > 0;

            // Always written, even when unchanged. Compare the max rule, which writes only on a
            // change.
            _indicator.SetEnabledAdjustmentPositionAndState(enabled, false);
        }
    }
}
