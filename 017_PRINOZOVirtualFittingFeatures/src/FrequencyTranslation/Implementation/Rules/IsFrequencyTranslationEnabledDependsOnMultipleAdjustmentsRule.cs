/*
 * Forces frequency translation off and locks it, along with its gain and bandwidth, when the
 * tinnitus microphone is muted or the environment is Music or Disabled. Otherwise it re-enables
 * the enable adjustment and leaves its position as it was.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules
{
    public class IsFrequencyTranslationEnabledDependsOnMultipleAdjustmentsRule
    {
        #region Data Members

        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationFeaturePreset;
        private readonly IReadOnlyAdjustment<EnvironmentName> _environment;
        private readonly IReadOnlyAdjustment<bool> _isTinnitusMicrophoneMuted;
        private readonly IPresetMovementListener _presetMovementListener;

        #endregion

        public IsFrequencyTranslationEnabledDependsOnMultipleAdjustmentsRule(IFrequencyTranslationFeaturePreset frequencyTranslationFeaturePreset,
                                                                             IReadOnlyAdjustment<EnvironmentName> environment,
                                                                             IReadOnlyAdjustment<bool> isTinnitusMicrophoneMuted,
                                                                             IPresetMovementListener presetMovementListener)
        {
            _frequencyTranslationFeaturePreset = frequencyTranslationFeaturePreset.ThrowIfNull(nameof(frequencyTranslationFeaturePreset));
            _environment = environment.ThrowIfNull(nameof(environment));
            // The tinnitus adjustment is optional; a null value is treated as not muted in Apply.
            _isTinnitusMicrophoneMuted = isTinnitusMicrophoneMuted;
            _presetMovementListener = presetMovementListener.ThrowIfNull(nameof(presetMovementListener));
        }

        public void Apply(bool isDeserializing)
        {
            // While deserializing, the rule runs only if a preset movement is in progress; other
            // deserialization is left untouched.
            if (isDeserializing && !_presetMovementListener.IsPresetMovementInProgress)
                return;

            if (_isTinnitusMicrophoneMuted?.Position == true || _environment.Position == EnvironmentName.Music || _environment.Position == EnvironmentName.Disabled)
            {
                // Gain and bandwidth maps can be null when the factory limits the feature to the
                // enable adjustment, hence the null-conditional calls; the enable adjustment
                // itself is dereferenced directly.
                _frequencyTranslationFeaturePreset.FrequencyTranslationGain?.ForcePositionAndDisable(0);
                _frequencyTranslationFeaturePreset.FrequencyTranslationBandwidth?.ForcePositionAndDisable(0);
                _frequencyTranslationFeaturePreset.IsFrequencyTranslationEnabled.ForcePositionAndDisable(false);
            }
            else
            {
                // Only the enabled state is restored here; the position forced to false earlier
                // stays until something else changes it.
                _frequencyTranslationFeaturePreset.IsFrequencyTranslationEnabled.Enabled = true;
            }
        }
    }
}
