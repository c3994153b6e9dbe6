/*
 * Chooses default noise-reduction and music-adaptation settings for an Advanced Environment
 * Classification preset when its environment changes, and turns each setting on or off according
 * to whether that environment supports it. Each static helper takes the target environment and the
 * star normal preset's current level. It returns a forced value (usually 0), a fixed target capped
 * by the position map, or the star normal level unchanged. ApplyEnvironmentChanges reads the
 * target preset's environment and fetches five adjustments through null-tolerant getters. It
 * pushes each helper's result with SetClosestEnabledPosition, then sets the enabled state from the
 * matching support check.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;
using static PRINOZO.VirtualFitting.Services.Environments.EnvironmentChangeAdjustmentHelper;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
	public class AecEnvironmentsSubService : EnvironmentsSubServiceBase
	{
		/// <summary>
		/// Marked with NeedsDependency; every preset getter below uses ?. on it, so without the
		/// feature each getter returns null and ApplyEnvironmentChanges skips that setting.
		/// </summary>
		[NeedsDependency]
		private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;

		/// <summary>
		/// Returns 0 where speech-in-noise reduction is unsupported, a target of 3 for Crowd and
		/// Restaurant, and otherwise the star normal level, which may be null.
		/// </summary>
		public static int? GetDefaultSpeechInNoiseReductionLevel(EnvironmentName environment, IPositionMap<int> speechInNoiseReductionPositionMap, int? starNormalLevel)
		{
			if (!IsSpeechInNoiseGainReductionSupported(environment))
				return 0;

			if (environment.IsAnyOf(EnvironmentName.Crowd, EnvironmentName.Restaurant))
			{
				var targetValue = 3;
				// When the map has no position 3, the target falls back to whatever
				// FindMaxEnabledPosition returns for that map.
				if (!speechInNoiseReductionPositionMap.ContainsPosition(targetValue))
					targetValue = speechInNoiseReductionPositionMap.FindMaxEnabledPosition();
				return targetValue;
			}

			return starNormalLevel;
		}

		/// <summary>
		/// The same check also decides the adjustment's enabled state in ApplyEnvironmentChanges.
		/// </summary>
		public static bool IsSpeechInNoiseGainReductionSupported(EnvironmentName environmentName)
			=> !environmentName.IsDisabledEnvironment &&
				!environmentName.IsReceiveStreamingFromNonAcoustic &&
				!environmentName.IsTelecoilEnvironment &&
				!environmentName.IsAnyOf(EnvironmentName.Music, EnvironmentName.Mute, EnvironmentName.Streaming);

		public static int? GetDefaultWindGainReductionLevel(EnvironmentName environment, IPositionMap<int> windGainReductionPositionMap, int? starNormalLevel)
		{
			// Music and Streaming are zeroed here on top of the support check; because the enabled
			// state uses only AreMachineAndWindGainReductionSupported, these environments can keep
			// the adjustment enabled at position 0.
			if (!AreMachineAndWindGainReductionSupported(environment) || environment.IsAnyOf(EnvironmentName.Music, EnvironmentName.Streaming))
				return 0;

			if (environment.IsAnyOf(EnvironmentName.Outdoors, EnvironmentName.Traffic))
			{
				// Outdoors and Traffic target 4, falling back to the map's maximum enabled
				// position when 4 is not a position in the map.
				var targetValue = 4;
				if (!windGainReductionPositionMap.ContainsPosition(targetValue))
					targetValue = windGainReductionPositionMap.FindMaxEnabledPosition();
				return targetValue;
			}

			return starNormalLevel;
		}

		/// <summary>
		/// Same zeroing rule as wind, but with no environment-specific target: every other
		/// environment inherits the star normal level.
		/// </summary>
		public static int? GetDefaultMachineGainReductionLevel(EnvironmentName environment, int? starNormalLevel)
		{
			if (!AreMachineAndWindGainReductionSupported(environment) || environment.IsAnyOf(EnvironmentName.Music, EnvironmentName.Streaming))
				return 0;

			return starNormalLevel;
		}

		/// <summary>
		/// Machine and wind share this one check for both their default level and their enabled
		/// state, so they are enabled or disabled together.
		/// </summary>
		public static bool AreMachineAndWindGainReductionSupported(EnvironmentName environmentName)
			=> !environmentName.IsTelecoilEnvironment && environmentName != EnvironmentName.ReceiveStreamingFromNonAcoustic;

		/// <summary>
		/// Reads the rule's UnsupportedEnvironments set, so changing that set changes this answer
		/// too.
		/// </summary>
		public static bool IsDamNoiseReductionSupportedByEnvironment(EnvironmentName environmentName)
			=> !PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.UnsupportedEnvironments.Contains(environmentName);

		public static int? GetDefaultTransientNoiseReductionLevel(EnvironmentName environment, int? starNormalLevel)
		{
			if (!IsTransientNoiseReductionLevelSupported(environment))
				return 0;

			return starNormalLevel;
		}

		public static bool IsTransientNoiseReductionLevelSupported(EnvironmentName environmentName)
			=> !environmentName.IsDisabledEnvironment && !environmentName.IsAnyOf(EnvironmentName.Music, EnvironmentName.Mute, EnvironmentName.Streaming);

		/// <summary>
		/// Forces false when the environment is unsupported or frequency translation is in use;
		/// otherwise returns the star normal state, which may be null.
		/// </summary>
		public static bool? GetDefaultDamNoiseReductionState(EnvironmentName environment, bool usesFreqTranslation, bool? starNormalLevel)
		{
			if (!IsDamNoiseReductionSupportedByEnvironment(environment) || usesFreqTranslation)
				return false;

			return starNormalLevel;
		}

		/// <summary>
		/// Streaming is handled before the support check, so it always targets 3, or the map's
		/// maximum enabled position if 3 is missing. Among the other environments, only Normal
		/// inherits the star normal level; all others get 0.
		/// </summary>
		public static int? GetDefaultMusicGainAdaptationStrength(EnvironmentName environment, IPositionMap<int> musicGainAdaptationPositionMap, int? starNormalLevel)
		{
			if (environment == EnvironmentName.Streaming)
			{
				var targetValue = 3;
				if (!musicGainAdaptationPositionMap.ContainsPosition(targetValue))
					targetValue = musicGainAdaptationPositionMap.FindMaxEnabledPosition();
				return targetValue;
			}

			if (!IsMusicGainAdaptationStrengthSupported(environment))
				return 0;

			if (environment == EnvironmentName.Normal)
				return starNormalLevel;

			return 0;
		}

		public static bool IsMusicGainAdaptationStrengthSupported(EnvironmentName environmentName)
			=> !environmentName.IsDisabledEnvironment && environmentName != EnvironmentName.Music;

		/// <summary>
		/// allowPositionChanges gates only the position writes; each adjustment's enabled state is
		/// refreshed on every call, so availability follows the target environment even when
		/// positions are kept.
		/// </summary>
		public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
		{
			// The target environment drives every default and support check below, while the star
			// normal preset supplies the level that unforced environments inherit.
			var targetEnvironment = GetEnvironmentAdjustment(targetPresetIndex, true).Position;

			var speechInNoiseTargetAdjustment = GetSpeechInNoiseReductionAdjustment(targetPresetIndex);

			if (speechInNoiseTargetAdjustment != null)
			{
				if (allowPositionChanges)
				{
					var speechInNoiseTargetValue = GetDefaultSpeechInNoiseReductionLevel(
						targetEnvironment,
						speechInNoiseTargetAdjustment.PositionMap,
						GetSpeechInNoiseReductionAdjustment(starNormalPresetIndex).Position);

					// A null result comes only from a null star normal position and leaves the
					// current position untouched; otherwise SetClosestEnabledPosition moves to the
					// nearest enabled position.
					if (speechInNoiseTargetValue.HasValue)
						EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(speechInNoiseTargetAdjustment, (adj) => adj.SetClosestEnabledPosition(speechInNoiseTargetValue.Value));
				}

				var isSpeechInNoiseSupported = IsSpeechInNoiseGainReductionSupported(targetEnvironment);
				EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(speechInNoiseTargetAdjustment, isSpeechInNoiseSupported);
			}

			var machineGainReductionTargetAdjustment = GetMachineGainReductionAdjustment(targetPresetIndex);

			if (machineGainReductionTargetAdjustment != null)
			{
				if (allowPositionChanges)
				{
					var machineNoiseTargetValue = GetDefaultMachineGainReductionLevel(
						targetEnvironment,
						GetMachineGainReductionAdjustment(starNormalPresetIndex).Position);

					if (machineNoiseTargetValue.HasValue)
						EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(machineGainReductionTargetAdjustment, (adj) => adj.SetClosestEnabledPosition(machineNoiseTargetValue.Value));
				}

				var isMachineNoiseSupported = AreMachineAndWindGainReductionSupported(targetEnvironment);
				EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(machineGainReductionTargetAdjustment, isMachineNoiseSupported);
			}

			var windNoiseGainReductionTargetAdjustment = GetWindNoiseGainReductionAdjustment(targetPresetIndex);

			if (windNoiseGainReductionTargetAdjustment != null)
			{
				if (allowPositionChanges)
				{
					var windNoiseTargetValue = GetDefaultWindGainReductionLevel(
						targetEnvironment,
						windNoiseGainReductionTargetAdjustment.PositionMap,
						GetWindNoiseGainReductionAdjustment(starNormalPresetIndex).Position);

					if (windNoiseTargetValue.HasValue)
						EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(windNoiseGainReductionTargetAdjustment, (adj) => adj.SetClosestEnabledPosition(windNoiseTargetValue.Value));
				}

				var isWindNoiseSupported = AreMachineAndWindGainReductionSupported(targetEnvironment);
				EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(windNoiseGainReductionTargetAdjustment, isWindNoiseSupported);
			}

			var transientNoiseTargetAdjustment = GetTransientNoiseReductionAdjustment(targetPresetIndex);

			if (transientNoiseTargetAdjustment != null)
			{
				if (allowPositionChanges)
				{
					// Transient reduction has no environment-specific target: unsupported
					// environments get 0 and all others the star normal level.
					var transientNoiseTargetValue = GetDefaultTransientNoiseReductionLevel(
						targetEnvironment,
						GetTransientNoiseReductionAdjustment(starNormalPresetIndex).Position);

					if (transientNoiseTargetValue.HasValue)
						EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(transientNoiseTargetAdjustment, (adj) => adj.SetClosestEnabledPosition(transientNoiseTargetValue.Value));
				}

				var isTransientSupported = IsTransientNoiseReductionLevelSupported(targetEnvironment);
				EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(transientNoiseTargetAdjustment, isTransientSupported);
			}

			var musicGainAdaptationTargetAdjustment = GetMusicGainAdaptationAdjustment(targetPresetIndex);

			if (musicGainAdaptationTargetAdjustment != null)
			{
				if (allowPositionChanges)
				{
					// For example, switching to Streaming yields 3 regardless of the star normal
					// level, while switching to Crowd yields 0.
					var musicAdaptationTargetValue = GetDefaultMusicGainAdaptationStrength(
						targetEnvironment,
						musicGainAdaptationTargetAdjustment.PositionMap,
						GetMusicGainAdaptationAdjustment(starNormalPresetIndex).Position);

					if (musicAdaptationTargetValue.HasValue)
						EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(musicGainAdaptationTargetAdjustment, (adj) => adj.SetClosestEnabledPosition(musicAdaptationTargetValue.Value));
				}

				var isMusicAdaptationSupported = IsMusicGainAdaptationStrengthSupported(targetEnvironment);
				EnvironmentChangeAdjustmentHelper.UpdateAdjustmentEnabledStateIfNeeded(musicGainAdaptationTargetAdjustment, isMusicAdaptationSupported);
			}
		}

		/// <summary>
		/// Each getter applies ?. to both the feature and the preset, returning null when either is
		/// absent so the matching block in ApplyEnvironmentChanges is skipped.
		/// </summary>
		private IAdjustment<int> GetMachineGainReductionAdjustment(int presetIndex) => _aecFeature?.FeaturePresets[presetIndex]?.MachineGainReductionLevel;

		private IAdjustment<int> GetWindNoiseGainReductionAdjustment(int presetIndex) => _aecFeature?.FeaturePresets[presetIndex]?.WindGainReductionLevel;

		private IAdjustment<int> GetTransientNoiseReductionAdjustment(int presetIndex) => _aecFeature?.FeaturePresets[presetIndex]?.TransientNoiseReductionLevel;

		private IAdjustment<int> GetSpeechInNoiseReductionAdjustment(int presetIndex) => _aecFeature?.FeaturePresets[presetIndex]?.SpeechInNoiseGainReductionLevel;

		private IAdjustment<int> GetMusicGainAdaptationAdjustment(int presetIndex) => _aecFeature?.FeaturePresets[presetIndex]?.MusicGainAdaptationStrength;
	}
}
