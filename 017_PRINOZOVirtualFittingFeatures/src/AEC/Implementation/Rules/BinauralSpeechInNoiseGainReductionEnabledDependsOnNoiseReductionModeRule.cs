/*
 * Keeps binaural speech-in-noise gain reduction in step with the noise reduction mode:
 * AutoSwitching maps to true and every other mode maps to false. Availability requires a
 * speech-in-noise level above 0 and a supported environment. Nothing changes while a preset
 * movement is in progress.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
	public class BinauralSpeechInNoiseGainReductionEnabledDependsOnNoiseReductionModeRule : IAdjustmentPositionDependencyRule<NoiseReductionMode, bool>
	{
		private IAdjustment<int> _speechInNoise;
		private IAdjustment<EnvironmentName> _environmentAdjustment;
		private IPresetMovementListenerPreset _presetMovementListenerPreset;

		public BinauralSpeechInNoiseGainReductionEnabledDependsOnNoiseReductionModeRule(IAdjustment<int> speechInNoise, IAdjustment<EnvironmentName> environmentAdjustment, IPresetMovementListenerPreset presetMovementListenerPreset)
		{
			_speechInNoise = speechInNoise.ThrowIfNull(nameof(speechInNoise));
			_environmentAdjustment = environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
			_presetMovementListenerPreset = presetMovementListenerPreset.ThrowIfNull(nameof(presetMovementListenerPreset));
		}

		public void Apply(IReadOnlyAdjustment<NoiseReductionMode> changingAdjustment, PositionChangedEventArgs<NoiseReductionMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			var noiseReduction = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			var binauralNoiseReduction = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
			// Changes that arrive during a preset movement are ignored entirely.
			if (_presetMovementListenerPreset.IsPresetMovementInProgress)
			{
				return;
			}

			binauralNoiseReduction.Enabled = _speechInNoise.Position > 0 && _environmentAdjustment.Position.CanBinauralSpeechInNoiseBeEnabledInEnvironment();
			var positionMap = binauralNoiseReduction.PositionMap;
			var autoNoiseReductionOn = noiseReduction.Position == NoiseReductionMode.AutoSwitching;
			// When the adjustment stays disabled, the true item keeps whatever enabled state it
			// already had.
			if (binauralNoiseReduction.Enabled)
			{
				binauralNoiseReduction.PositionMap[true].Enabled = true; // always on is allowed because feature is enabled and position will be changed below
			}

			// The position changes only if the matching item exists and is enabled. For example,
			// AutoSwitching while the adjustment is disabled and its true item was disabled
			// earlier leaves the position untouched.
			if (positionMap.TryGetPositionItem(autoNoiseReductionOn, out IPositionItem positionItem) && positionItem.Enabled)
			{
				binauralNoiseReduction.SetPositionEvenIfDisabled(autoNoiseReductionOn);
			}
		}
	}
}
