/*
 * Sets adaptive tuning update-enable flags and strength settings per environment for noise
 * reduction, Dnn speech enhancement and frequency translation. It also checks whether an
 * environment uses Dnn speech enhancement and runs an action for each environment.
 */
using PRINOZO.VirtualFitting.Features.Meco;
using System;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
	public interface IFrequencyTranslationAdaptiveTuningParametersAccessor
	{
		/// <summary>
		/// Each setter's value parameter defaults to null when the caller omits it.
		/// </summary>
		void SetNoiseReductionModeUpdateEnable(
			AdaptiveTuningEnvironment environment,
			bool? updateEnable = null);

		void SetMnrBnrNoiseReductionStrengthSetting(
			AdaptiveTuningEnvironment environment,
			string strengthSetting = null);

		void SetDnnSpeechEnhancementStrengthSettingUpdateEnable(
			AdaptiveTuningEnvironment environment,
			bool? updateEnable = null);

		void SetDnnSpeechEnhancementStrengthSetting(
			AdaptiveTuningEnvironment environment,
			string strengthSetting = null);

		void SetFrequencyTranslationUpdateEnable(
			AdaptiveTuningEnvironment environment,
			bool? updateEnable = null);

		bool DoesEnvironmentUseDnnSpeechEnhancement(
			AdaptiveTuningEnvironment environment);

		void LoopThroughAdaptiveTuningEnvironments(
			Action<AdaptiveTuningEnvironment> toDo);
	}
}
