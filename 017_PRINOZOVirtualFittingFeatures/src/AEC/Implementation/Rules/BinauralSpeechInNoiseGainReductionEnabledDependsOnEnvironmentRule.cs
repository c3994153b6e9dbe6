/*
 * Decides whether binaural speech-in-noise gain reduction may be on, and at which position,
 * whenever the environment adjustment changes. Apply first rules out unsupported environments and
 * unpaired devices. It then ties availability to the speech-in-noise level and forces the feature
 * off under frequency translation or test mode on either side. Otherwise it applies a best-fit
 * default from the environment and the patient age group. Pairing is signalled only by the
 * other-side properties, which are set after construction.
 */
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
	public class BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
	{
		/// <summary>
		/// Public so that the environment extension method can test membership; any environment
		/// listed here makes the feature unavailable.
		/// </summary>
		public static readonly HashSet<EnvironmentName> UnsupportedEnvironments = new HashSet<EnvironmentName>(
			new[]
			{
				EnvironmentName.Mute,
				EnvironmentName.Streaming,
				EnvironmentName.Telephone,
				EnvironmentName.AutomaticTelephone,
				EnvironmentName.Music,
				EnvironmentName.Telecoil,
				EnvironmentName.AutomaticTelecoil,
				EnvironmentName.TelecoilLoop,
				EnvironmentName.Disabled,
				EnvironmentName.ReceiveStreamingFromNonAcoustic,
				EnvironmentName.ReceiveStreamingFromNonAcousticMicOn0dB,
				EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus3dB,
				EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus6dB,
				EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus9dB,
				EnvironmentName.ReceiveStreamingFromAcoustic,
				EnvironmentName.ReceiveStreamingFromAcousticMicOn0dB,
				EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus3dB,
				EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus6dB,
				EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus9dB,
				EnvironmentName.NormalOffset0db,
				EnvironmentName.NormalOffsetMinus6db,
				EnvironmentName.NormalOffsetMinus10db,
				EnvironmentName.NormalOffsetMinus16db,
				EnvironmentName.NormalOffsetMinus40db
			});

		private readonly IAdjustment<bool> _isFrequencyTranslationEnabled;
		private readonly IAdjustment<int> _speechInNoiseGainReductionLevel;
		private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
		private readonly IPatientInformationFeature _patientInformationFeature;

		public IAdjustment<bool> OtherSideIsFrequencyTranslationEnabled { get; set; }

		public IFittingConfigurationFeature OtherSideFittingConfigurationFeature { get; internal set; }

		public BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule(IAdjustment<bool> isFrequencyTranslationEnabled,
		                                                                         IAdjustment<int> speechInNoiseGainReductionLevel,
		                                                                         IFittingConfigurationFeature fittingConfigurationFeature,
		                                                                         IPatientInformationFeature patientInformationFeature)
		{
			// Only this argument is null-checked; the other three are dereferenced in Apply
			// without a check.
			_isFrequencyTranslationEnabled = isFrequencyTranslationEnabled.ThrowIfNull(nameof(isFrequencyTranslationEnabled));
			_speechInNoiseGainReductionLevel = speechInNoiseGainReductionLevel;
			_fittingConfigurationFeature = fittingConfigurationFeature;
			_patientInformationFeature = patientInformationFeature;
		}

		public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			var environment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment)).Position;
			var binauralSpeechInNoiseGainReductionAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
			// A null other-side adjustment means there is no partner device, and that disables the
			// feature below.
			var isPairedDevice = OtherSideIsFrequencyTranslationEnabled != null;

			if (!environment.CanBinauralSpeechInNoiseBeEnabledInEnvironment() || !isPairedDevice)
			{
				// The position is set before the adjustment is disabled, and the true item is
				// disabled too, so the feature cannot be switched on while this state lasts.
				binauralSpeechInNoiseGainReductionAdjustment.SetPositionEvenIfDisabled(false);
				binauralSpeechInNoiseGainReductionAdjustment.PositionMap[true].Enabled = false; // always on might be not available in certain environments
				binauralSpeechInNoiseGainReductionAdjustment.Enabled = false;
				return;
			}

			// A level of 0 leaves the adjustment disabled, but the true item is still re-enabled
			// for a later level change.
			binauralSpeechInNoiseGainReductionAdjustment.Enabled = _speechInNoiseGainReductionLevel.Position > 0;
			binauralSpeechInNoiseGainReductionAdjustment.PositionMap[true].Enabled = true;           // always on might be not available in certain environments

			// An unset other-side property counts as false through the null-conditional fallback.
			if (_isFrequencyTranslationEnabled.Position || (OtherSideIsFrequencyTranslationEnabled?.Position ?? false) ||
			    _fittingConfigurationFeature.IsInTestMode() || (OtherSideFittingConfigurationFeature?.IsInTestMode() ?? false))
			{
				binauralSpeechInNoiseGainReductionAdjustment.SetPositionEvenIfDisabled(false);
				return;
			}

			// Reached only for a paired device in a supported environment, with no frequency
			// translation and no test mode on either side.
			binauralSpeechInNoiseGainReductionAdjustment.SetPositionEvenIfDisabled(BinauralNoiseReductionBestFitPosition(environment, _patientInformationFeature.PatientAgeGroup));
		}

		public static bool BinauralNoiseReductionBestFitPosition(EnvironmentName environment, PatientAgeGroup patientAgeGroup)
		{
			// Only adults get a best fit of true, and only in Crowd or Restaurant: Adult in Crowd
			// gives true, while a non-adult in Crowd gives false.
			if (patientAgeGroup != PatientAgeGroup.Adult)
			{
				return false;
			}

			return environment == EnvironmentName.Crowd || environment == EnvironmentName.Restaurant;
		}
	}
}
