/*
 * Returns parameter identifiers from an adaptive tuning environment name for five settings. These
 * are noise reduction mode update enable, Mnr/Bnr strength, Dnn speech enhancement strength and
 * its update enable, and frequency translation update enable.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
	public interface IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider
	{
		ParameterIdentifier GetAdaptiveTuningNoiseReductionModeUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment);

		ParameterIdentifier GetAdaptiveTuningMnrBnrNoiseReductionStrengthSettingParameterIdentifier(string adaptiveTuningEnvironment);

		ParameterIdentifier GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment);

		ParameterIdentifier GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingParameterIdentifier(string adaptiveTuningEnvironment);

		ParameterIdentifier GetAdaptiveTuningFrequencyTranslationUpdateEnableParameterIdentifier(string adaptiveTuningEnvironment);
	}
}
