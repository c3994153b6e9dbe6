/*
 * Reacts to changes of the speech-in-noise level and keeps binaural gain reduction available only
 * when the level is above 0, the environment supports it and a partner device is present. When the
 * level drops to 0 or the environment is unsupported, the feature is forced off and disabled. In
 * that case the partner's level may also be copied from this side. The other-side properties
 * signal pairing and are set after construction.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
	public class BinauralSpeechInNoiseGainReductionEnabledDependsOnSpeechInNoiseGainReductionAndEnvironmentRule : IAdjustmentPositionDependencyRule<int, bool>
	{
		private readonly IAdjustment<EnvironmentName> _environmentAdjustment;
		private readonly IPresetMovementListenerPreset _presetMovementListenerPreset;
		private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

		public IAdvancedEnvironmentClassificationFeaturePreset OtherSideAdvancedEnvironmentClassificationFeaturePreset { get; set; }

		public IFittingConfigurationFeature OtherSideFittingConfigurationFeature { get; set; }

		public BinauralSpeechInNoiseGainReductionEnabledDependsOnSpeechInNoiseGainReductionAndEnvironmentRule(IAdjustment<EnvironmentName> environmentAdjustment, IPresetMovementListenerPreset presetMovementListenerPreset,
		                                                                                                       IFittingConfigurationFeature fittingConfigurationFeature)
		{
			_environmentAdjustment = environmentAdjustment;
			_presetMovementListenerPreset = presetMovementListenerPreset.ThrowIfNull(nameof(presetMovementListenerPreset));
			_fittingConfigurationFeature = fittingConfigurationFeature;
		}

		public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			var autoAecLevel = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			var binauralAutoAecEnabled = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			// Skipped when deserializing outside a preset movement, or when only the other side is
			// in test mode.
			if ((!_presetMovementListenerPreset.IsPresetMovementInProgress && positionChangeInfo.IsDeserializing)
			    || ((OtherSideFittingConfigurationFeature?.IsInTestMode() ?? false) && !_fittingConfigurationFeature.IsInTestMode()))
			{
				return;
			}

			var autoAecLevelIsGreaterThanZero = autoAecLevel.Position > 0;
			var isPairedDevice = OtherSideAdvancedEnvironmentClassificationFeaturePreset != null;
			var environmentAdjustment = _environmentAdjustment;
			// A null environment adjustment yields null here; null compares unequal to false, so
			// it counts as supported.
			var environmentSupportsBinauralSpeechInNoise = environmentAdjustment?.Position.CanBinauralSpeechInNoiseBeEnabledInEnvironment() != false;

			if (autoAecLevelIsGreaterThanZero && environmentSupportsBinauralSpeechInNoise)
			{
				// Only availability changes here; the current position is left as it is.
				binauralAutoAecEnabled.Enabled = isPairedDevice;
			}
			else
			{
				var otherSideAdvancedEnvironmentClassificationFeaturePreset = OtherSideAdvancedEnvironmentClassificationFeaturePreset;
				// Copying the level requires a partner whose level adjustment is enabled and whose
				// binaural feature is on, and this side must not be in test mode.
				var adjustToSameLevelAsOtherSide = isPairedDevice
				                                   && otherSideAdvancedEnvironmentClassificationFeaturePreset != null
				                                   && (otherSideAdvancedEnvironmentClassificationFeaturePreset.SpeechInNoiseGainReductionLevel?.Enabled ?? false)
				                                   && (otherSideAdvancedEnvironmentClassificationFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled?.Position ?? false)
				                                   && !_fittingConfigurationFeature.IsInTestMode();
				// The false item is made enabled before the position is forced to false.
				if (!binauralAutoAecEnabled.PositionMap[false].Enabled)
				{
					binauralAutoAecEnabled.PositionMap[false].Enabled = true;
				}

				binauralAutoAecEnabled.SetPositionEvenIfDisabled(false);
				binauralAutoAecEnabled.Enabled = false;

				if (adjustToSameLevelAsOtherSide)
				{
					// Copies this side's level to the partner; for example, lowering this side to
					// 0 sets the partner's level to 0.
					otherSideAdvancedEnvironmentClassificationFeaturePreset.SpeechInNoiseGainReductionLevel.Position = autoAecLevel.Position;
				}
			}

			if (!binauralAutoAecEnabled.Position)
			{
				// While the feature is off, the true item is offered only with a partner and a
				// supported environment.
				binauralAutoAecEnabled.PositionMap[true].Enabled = isPairedDevice && environmentSupportsBinauralSpeechInNoise;
			}
		}
	}
}
