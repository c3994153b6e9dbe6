/*
 * Keeps adaptive tuning parameters in step with frequency translation for the star normal preset.
 * For each adaptive tuning environment that uses DNN speech enhancement, it writes override values
 * when the tuning mode is Dynamic and frequency translation is enabled. Otherwise it writes
 * defaults. Apply runs this with the instance's stored preset, environments feature and mode
 * adjustment. The static methods let callers run the same logic with their own arguments.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules
{
    public class DynamicAdaptiveTuningDependsOnFrequencyTranslationEnableAndEdgeModeRule
    {
        #region Variables

        private readonly int _presetIndex;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IAdjustment<AdaptiveTuningMode> _adaptiveTuningModeAdjustment;
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationFeaturePreset;

        #endregion

        #region Constructor

        public DynamicAdaptiveTuningDependsOnFrequencyTranslationEnableAndEdgeModeRule(IFrequencyTranslationFeaturePreset frequencyTranslationFeaturePreset,
                                                                                       IEnvironmentsFeature environmentsFeature,                                                                                        
                                                                                       IAdjustment<AdaptiveTuningMode> adaptiveTuningModeAdjustment,
                                                                                       int presetIndex)
        {
            _presetIndex = presetIndex;
            // The three references are required; the preset index is stored unchecked and only
            // compared later.
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _adaptiveTuningModeAdjustment = adaptiveTuningModeAdjustment.ThrowIfNull(nameof(adaptiveTuningModeAdjustment));
            _frequencyTranslationFeaturePreset = frequencyTranslationFeaturePreset.ThrowIfNull(nameof(frequencyTranslationFeaturePreset));
        }

        #endregion

        #region Public Methods

        public void Apply(bool isDeserializing)
        {
            // During deserialization nothing is written, so loaded parameter values are left as
            // they are.
            if (isDeserializing)
                return;

            ApplyRulesForAdaptiveTuningEnvironments(_presetIndex, _environmentsFeature, _adaptiveTuningModeAdjustment, _frequencyTranslationFeaturePreset);
        }

        #endregion

        #region Public Static Methods

        public static void ApplyRulesForAdaptiveTuningEnvironments(int presetIndex, IEnvironmentsFeature environmentsFeature,
                                                                   IAdjustment<AdaptiveTuningMode> adaptiveTuningModeAdjustment,
                                                                   IFrequencyTranslationFeaturePreset frequencyTranslationFeaturePreset)
        {
            // Only the preset the environments feature reports as star normal is affected; for any
            // other index the call does nothing.
            if (presetIndex != environmentsFeature.GetStarNormalPresetIndex())
                return;

            // The preset's adaptive tuning accessor is used without a null check, so this path
            // requires the preset to carry one.
            frequencyTranslationFeaturePreset.AdaptiveTuningParameterAccessor.LoopThroughAdaptiveTuningEnvironments(
                environment => ApplyForEnvironment(environment, adaptiveTuningModeAdjustment, frequencyTranslationFeaturePreset));
        }

        /// <summary>
        /// Writes each setter's C# default value, for example false for a boolean parameter and
        /// null for a string parameter, to the five parameters the override method changes.
        /// </summary>
        public static void ResetFrequencyTranslationImpactedParametersToDefaults(AdaptiveTuningEnvironment adaptiveTuningEnvironment, IFrequencyTranslationAdaptiveTuningParametersAccessor parameterAccessor)
        {
            parameterAccessor.ThrowIfNull(nameof(parameterAccessor));

            parameterAccessor.SetFrequencyTranslationUpdateEnable(adaptiveTuningEnvironment, default);
            parameterAccessor.SetNoiseReductionModeUpdateEnable(adaptiveTuningEnvironment, default);
            parameterAccessor.SetDnnSpeechEnhancementStrengthSettingUpdateEnable(adaptiveTuningEnvironment, default);
            parameterAccessor.SetDnnSpeechEnhancementStrengthSetting(adaptiveTuningEnvironment, default);
            parameterAccessor.SetMnrBnrNoiseReductionStrengthSetting(adaptiveTuningEnvironment, default);
        }

        /// <summary>
        /// Turns off the three update-enable flags and sets fixed setting names for DNN speech
        /// enhancement strength and MNR/BNR noise reduction strength.
        /// </summary>
        public static void SetParametersToFrequencyTranslationOverrideValues(AdaptiveTuningEnvironment adaptiveTuningEnvironment, IFrequencyTranslationAdaptiveTuningParametersAccessor parameterAccessor)
        {
            parameterAccessor.ThrowIfNull(nameof(parameterAccessor));

            parameterAccessor.SetFrequencyTranslationUpdateEnable(adaptiveTuningEnvironment, false);
            parameterAccessor.SetNoiseReductionModeUpdateEnable(adaptiveTuningEnvironment, false);
            parameterAccessor.SetDnnSpeechEnhancementStrengthSettingUpdateEnable(adaptiveTuningEnvironment, false);
            parameterAccessor.SetDnnSpeechEnhancementStrengthSetting(adaptiveTuningEnvironment, "DnnSpeechEnhancementStrengthOff");
            parameterAccessor.SetMnrBnrNoiseReductionStrengthSetting(adaptiveTuningEnvironment, "MnrBnrNoiseReductionStrength3");
        }

        #endregion

        #region Private Methods

        private static void ApplyForEnvironment(AdaptiveTuningEnvironment environment,
                                                IAdjustment<AdaptiveTuningMode> adaptiveTuningModeAdjustment,
                                                IFrequencyTranslationFeaturePreset frequencyTranslationFeaturePreset)
        {

            var parameterAccessor = frequencyTranslationFeaturePreset.AdaptiveTuningParameterAccessor;

            // Environments that do not use DNN speech enhancement are skipped, so neither
            // overrides nor defaults are written to them.
            if (!parameterAccessor.DoesEnvironmentUseDnnSpeechEnhancement(environment))
            {
                return;
            }

            // Both conditions are needed: Dynamic mode with frequency translation off, or any
            // other mode with it on, falls through to the reset.
            if (adaptiveTuningModeAdjustment.Position == AdaptiveTuningMode.Dynamic && frequencyTranslationFeaturePreset.IsFrequencyTranslationEnabled.Position)
            {
                SetParametersToFrequencyTranslationOverrideValues(environment, parameterAccessor);
                return;
            }

            ResetFrequencyTranslationImpactedParametersToDefaults(environment, parameterAccessor);
        }

        #endregion
    }
}
