/*
 * Parses five configured parameter names into ParameterIdentifier templates once, at construction,
 * and then hands out identifiers for a given adaptive tuning environment on request. Each getter
 * passes its stored template, the fixed placeholder text and the caller's environment string to
 * ParameterIdentifier.Replace, so any environment-specific part of a configured name is expressed
 * through that placeholder. The accessor in this document calls every getter with the string that
 * AdaptiveTuning.AsString(environment, true) returns, so one provider instance serves all
 * environments of a tuning version.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    public class FrequencyTranslationAdaptiveTuningParameterIdentifierProvider : IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider
    {
        /// <summary>
        /// The literal marker that ForContext hands to Replace as the part to swap for the
        /// environment string; being internal, other code in the same assembly can build names
        /// using the same marker.
        /// </summary>
        internal const string AdaptiveTuningContextPlaceholder = "PlaceHolder";

        /// <summary>
        /// Parsed templates, one per tuning parameter; they are set only in the constructor and are
        /// read again by every getter call.
        /// </summary>
        private readonly ParameterIdentifier _adaptiveTuningNoiseReductionModeUpdateEnable;
        private readonly ParameterIdentifier _adaptiveTuningMnrBnrNoiseReductionStrengthSetting;
        private readonly ParameterIdentifier _adaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnable;
        private readonly ParameterIdentifier _adaptiveTuningDnnSpeechEnhancementStrengthSetting;
        private readonly ParameterIdentifier _adaptiveTuningFrequencyTranslationUpdateEnable;

        /// <summary>
        /// The constructor's parameter order differs from the order of the fields and getters: DNN
        /// strength, DNN update enable, frequency translation update enable, MNR/BNR strength, then
        /// noise-reduction mode update enable. Callers passing positional arguments must follow
        /// this order, or identifiers get silently swapped.
        /// </summary>
        public FrequencyTranslationAdaptiveTuningParameterIdentifierProvider(
            string adaptiveTuningDnnSpeechEnhancementStrengthSettingParameterName,
            string adaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnableParameterName,
            string adaptiveTuningFrequencyTranslationUpdateEnableParameterName,
            string adaptiveTuningMnrBnrNoiseReductionStrengthSettingParameterName,
            string adaptiveTuningNoiseReductionModeUpdateEnableParameterName)
        {
            // Parsing happens once here, so the getters only perform the placeholder substitution.
            _adaptiveTuningNoiseReductionModeUpdateEnable = ParameterIdentifier.Parse(adaptiveTuningNoiseReductionModeUpdateEnableParameterName);
            _adaptiveTuningMnrBnrNoiseReductionStrengthSetting = ParameterIdentifier.Parse(adaptiveTuningMnrBnrNoiseReductionStrengthSettingParameterName);
            _adaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnable = ParameterIdentifier.Parse(adaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnableParameterName);
            _adaptiveTuningDnnSpeechEnhancementStrengthSetting = ParameterIdentifier.Parse(adaptiveTuningDnnSpeechEnhancementStrengthSettingParameterName);
            _adaptiveTuningFrequencyTranslationUpdateEnable = ParameterIdentifier.Parse(adaptiveTuningFrequencyTranslationUpdateEnableParameterName);
        }

        /// <summary>
        /// Each getter differs only in which template it passes to ForContext.
        /// </summary>
        public ParameterIdentifier GetAdaptiveTuningNoiseReductionModeUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment) => ForContext(_adaptiveTuningNoiseReductionModeUpdateEnable, adaptiveTuningEnvironment);
        public ParameterIdentifier GetAdaptiveTuningMnrBnrNoiseReductionStrengthSettingParameterIdentifier(string adaptiveTuningEnvironment) => ForContext(_adaptiveTuningMnrBnrNoiseReductionStrengthSetting, adaptiveTuningEnvironment);
        public ParameterIdentifier GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment) => ForContext(_adaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnable, adaptiveTuningEnvironment);
        public ParameterIdentifier GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingParameterIdentifier(string adaptiveTuningEnvironment) => ForContext(_adaptiveTuningDnnSpeechEnhancementStrengthSetting, adaptiveTuningEnvironment);
        public ParameterIdentifier GetAdaptiveTuningFrequencyTranslationUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment) => ForContext(_adaptiveTuningFrequencyTranslationUpdateEnable, adaptiveTuningEnvironment);

        /// <summary>
        /// Shared by all five getters, so every identifier uses the same placeholder text.
        /// </summary>
        private static ParameterIdentifier ForContext(ParameterIdentifier parameter, string adaptiveTuningEnvironment) =>
            parameter.Replace(AdaptiveTuningContextPlaceholder, adaptiveTuningEnvironment);
    }
}
