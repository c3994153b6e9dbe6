/*
 * Tests an environment against the UnsupportedEnvironments set of the named rule. An environment
 * absent from that set is allowed, so any value not listed returns true.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
	internal static class EnvironmentNameExtensions
	{
		public static bool CanBinauralSpeechInNoiseBeEnabledInEnvironment(this EnvironmentName environment)
		{
			return !BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.UnsupportedEnvironments.Contains(environment);
		}

		public static bool CanDamNoiseReductionBeEnabledInEnvironment(this EnvironmentName environment)
		{
			return !PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.UnsupportedEnvironments.Contains(environment);
		}
	}
}
