namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.VolumeControl;

    /// <summary>
    /// VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule
    /// </summary>
    public class VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule
        : IVolumeControlIndicatorDependsOnVolumeControlFeatureRule {
        /// <summary>
        /// Gain distance from the lowest gain position, in the gain map's units. For example, a
        /// gain 35 above the bottom keeps VCMax enabled, and 40 disables it.
        /// </summary>
        private const int MaxDistanceFormBottom = 40;
        private const int MaxDistanceFormBottomForBluetooth = 20;
        private readonly IIndicator _indicator;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IAdjustment<IndicatorVolumeControlScheme> _volumeControlSchemeAdjustment;
        private readonly EnableUserControlIndicatorsRule _enableUserControlIndicatorsRule;
        private readonly IAdjustment<int> _dynamicReserveGain;
        private readonly bool _hasRotaryVolumeControl;
        private readonly bool _canVolumeBeChangedExternally;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule"/>
        /// class.
        /// </summary>
        /// <param name="indicator">indicator.</param>
        /// <param name="volumeControlFeature">volume control feature.</param>
        /// <param name="volumeControlSchemeAdjustment">volume control scheme adjustment.</param>
        /// <param name="enableUserControlIndicatorsRule">indicateUserControlRule.</param>
        /// <param name="dynamicReserveGain">The dynamic reserve gain adjustment</param>
        /// <param name="hasRotaryVolumeControl">indicates if the instument has a rotary</param>
        /// <param name="canVolumeBeChangedExternally">can volume be changed via defining device volume</param>
        public VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule(
            IIndicator indicator,
            IVolumeControlFeature volumeControlFeature,
            IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment,
            EnableUserControlIndicatorsRule enableUserControlIndicatorsRule,
            IAdjustment<int> dynamicReserveGain,
            bool hasRotaryVolumeControl,
            bool canVolumeBeChangedExternally
        ) {
            _indicator
                = indicator.ThrowIfNull(nameof(indicator));
            _volumeControlFeature
                = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            // Not null-checked. A null scheme adjustment takes the non-Scheme2 path.
            _volumeControlSchemeAdjustment
                = volumeControlSchemeAdjustment;
            _enableUserControlIndicatorsRule
                = enableUserControlIndicatorsRule;
            _dynamicReserveGain
                = dynamicReserveGain;
            _hasRotaryVolumeControl
                = hasRotaryVolumeControl;
            _canVolumeBeChangedExternally = canVolumeBeChangedExternally;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="isDeserializing">
        /// Indicates if the calling operation is
        /// deserializing
        /// </param>
        public void Apply(bool isDeserializing) {
            if (isDeserializing) {
                return;
            }

            bool enabled;
            // In Scheme2, VCMax needs more than one upward step, while VCIncrease needs only one.
            // With exactly one step, only the increase tone is enabled.
            if (_volumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2) {
                _indicator.IndicatorStyle.Position = IndicatorStyle.VolumeControlScheme2;
                var volumeStepsUpward = _volumeControlFeature.NumberOfUsableStepsUpward;
                enabled = (_enableUserControlIndicatorsRule?.CanEnableVolumeControlIndicators() ?? true)
                    && volumeStepsUpward > 1;
            }
            else {
                enabled = _enableUserControlIndicatorsRule?.CanEnableVolumeControlIndicators() ?? true;
                if (enabled) {
                    //keep distance under 40dB from bottom to appear at the steps control on top.
                    var distanceFromBottom = _volumeControlFeature.Gain.Position
                        - _volumeControlFeature.Gain.PositionMap.OrderedPositions[0];

                    // A rotary or digital-rotary control uses the 40 limit regardless of whether
                    // volume can be changed externally.
                    if (_hasRotaryVolumeControl || (_volumeControlFeature.FunctionsLikeDigitalRotary?.Position ?? false)) {
                        enabled = distanceFromBottom < MaxDistanceFormBottom;
                    }
                    else {
                        var bluetoothDistanceFormBottomOffset = _canVolumeBeChangedExternally 
                            ? MaxDistanceFormBottomForBluetooth : MaxDistanceFormBottom;
                        // When volume can be changed externally, the 20 offset chosen above limits
                        // the distance; otherwise the 40 limit applies.
                        enabled = distanceFromBottom < bluetoothDistanceFormBottomOffset;
                    }
                }
            }

            // Written only on change, to avoid re-setting an unchanged state.
            if (_indicator.Enabled.Enabled != enabled) {
                _indicator.SetEnabledAdjustmentPositionAndState(enabled, false);
            }
        }
    }
}
