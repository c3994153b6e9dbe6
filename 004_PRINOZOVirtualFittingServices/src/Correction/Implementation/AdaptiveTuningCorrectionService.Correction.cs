using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Services.Correction.Implementation
{
    public partial class AdaptiveTuningCorrectionService
    {
        /// <summary>
        /// The frequency translation rule skips its work while a session is deserialized; once it is
        /// loaded, the rule is applied again to every preset that has adaptive tuning parameters.
        /// </summary>
        public void CorrectParameterValues()
        {
            if (_frequencyTranslationFeature == null)
            {
                return;
            }

            foreach (var frequencyTranslationPreset in _frequencyTranslationFeature.FeaturePresets)
            {
                if (frequencyTranslationPreset.AdaptiveTuningParameterAccessor == null)
                {
                    continue;
                }

                DynamicAdaptiveTuningDependsOnFrequencyTranslationEnableAndEdgeModeRule.ApplyRulesForAdaptiveTuningEnvironments(
                    frequencyTranslationPreset.PresetIndex, _environmentsFeature, _adaptiveTuningFeature.AdaptiveTuningMode, frequencyTranslationPreset);
            }
        }
    }
}
