/*
 * Copies advanced environment classification settings from a source aid during a swap fit, both
 * globally and per preset. Ear-to-ear flags are copied only when this aid's wireless configuration
 * reports it as paired; switching speeds and motion adaptation are always copied. Per-preset
 * values go through ForEachSupportedPreset, which receives the preset map and the receiver-change
 * flag and hands the callback destination presets with source indexes. The binaural
 * speech-in-noise flag has its own helper. When the source lacks that flag, the helper can fall
 * back to a best-fit value derived from environment, frequency-translation, other-side and
 * patient-age state.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;

public class AdvancedEnvironmentClassificationSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
{
        [NeedsDependency]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature = null!;

        [NeedsBinauralDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature? _otherSideAdvancedEnvironmentClassificationFeature;

        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature? _frequencyTranslationFeature;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature = null!;

        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature = null!;

        /// <summary>
        /// Listed as predecessors; the binaural fallback below reads this aid's
        /// frequency-translation presets.
        /// </summary>
        public override IReadOnlyList<Type> NeedsToRunAfter => new [] { typeof(FrequencyTranslationSwapFitSubService), typeof(FittingConfigurationSwapFitSubService) };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IAdvancedEnvironmentClassificationFeature>();

            if (sourceFeature == null)
            {
                return;
            }

            // Ear-to-ear settings are skipped for an unpaired aid, which leaves the destination's
            // values untouched.
            if (_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                _advancedEnvironmentClassificationFeature.IsWindEarToEarEnabled.SwapFromAdjustment(sourceFeature.IsWindEarToEarEnabled, false);
                _advancedEnvironmentClassificationFeature.IsMachineEarToEarEnabled.SwapFromAdjustment(sourceFeature.IsMachineEarToEarEnabled, false);
                _advancedEnvironmentClassificationFeature.IsMusicEarToEarEnabled.SwapFromAdjustment(sourceFeature.IsMusicEarToEarEnabled, false);
                _advancedEnvironmentClassificationFeature.IsAdvancedEnvironmentClassificationEarToEarEnabled.SwapFromAdjustment(sourceFeature.IsAdvancedEnvironmentClassificationEarToEarEnabled, false);
            }
            
            _advancedEnvironmentClassificationFeature.WindSwitchingSpeed.SwapFromAdjustment(sourceFeature.WindSwitchingSpeed, false);
            _advancedEnvironmentClassificationFeature.MachineSwitchingSpeed.SwapFromAdjustment(sourceFeature.MachineSwitchingSpeed, false);
            _advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled.SwapFromAdjustment(sourceFeature.ImuMotionAdaptationEnabled, false);

            ForEachSupportedPreset<IAdvancedEnvironmentClassificationFeaturePreset>(_advancedEnvironmentClassificationFeature, (destPreset, sourceIndex) =>
            {
                // sourceIndex indexes the source's presets, while the destination preset carries
                // its own PresetIndex, so the two can differ.
                var sourcePreset = sourceFeature.FeaturePresets[sourceIndex];

                // Passes the destination's preset index rather than sourceIndex, because the
                // fallback reads this aid's environment and frequency-translation presets.
                CopyIsBinauralSpeechInNoiseGainReductionEnabledAdjustment(destPreset.PresetIndex, sourcePreset.IsBinauralSpeechInNoiseGainReductionEnabled,
                    destPreset.IsBinauralSpeechInNoiseGainReductionEnabled);

                destPreset.SpeechInNoiseGainReductionLevel.SwapFromAdjustment(sourcePreset.SpeechInNoiseGainReductionLevel, false);
                destPreset.MusicGainAdaptationStrength.SwapFromAdjustment(sourcePreset.MusicGainAdaptationStrength, false);
                destPreset.WindGainReductionLevel.SwapFromAdjustment(sourcePreset.WindGainReductionLevel, false);
                destPreset.MachineGainReductionLevel.SwapFromAdjustment(sourcePreset.MachineGainReductionLevel, false);
                destPreset.TransientNoiseReductionLevel.SwapFromAdjustment(sourcePreset.TransientNoiseReductionLevel, false);
            }, isDuringReceiverChange, presetMap);
        }

        /// <summary>
        /// Sets the destination's binaural speech-in-noise flag: copied from the source when the
        /// source has one, otherwise possibly switched on by best-fit rules. Enabled is forced to
        /// true for the duration and restored to its saved value at the end, so the adjustment's
        /// enabled state is the same afterwards.
        /// </summary>
        private void CopyIsBinauralSpeechInNoiseGainReductionEnabledAdjustment(int presetIndex, IAdjustment<bool>? sourceAdjustment, IAdjustment<bool>? destinationAdjustment)
        {
            if (destinationAdjustment == null)
            {
                return;
            }

            var orgEnabled = destinationAdjustment.Enabled;
            destinationAdjustment.Enabled = true;
            if (sourceAdjustment != null)
            {
                destinationAdjustment.SwapFromAdjustment(sourceAdjustment, false);
            }
            else
            {
                // The fallback can only set true; if any condition fails the destination keeps its
                // current position. Example: with no frequency-translation feature the value below
                // is null, and null == false is false, so nothing changes.
                var environmentPosition = EnvironmentsFeature!.FeaturePresets[presetIndex].Environment.Position;
                // Despite its name this reads this aid's frequency-translation feature; it is null
                // when the feature or its adjustment is missing.
                var sourceIsFrequencyTransEnabled = _frequencyTranslationFeature?.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled?.Position;
                if (_otherSideAdvancedEnvironmentClassificationFeature!= null &&
                    _otherSideAdvancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].IsBinauralSpeechInNoiseGainReductionEnabled != null &&
                    !BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.UnsupportedEnvironments.Contains(environmentPosition) &&
                    sourceIsFrequencyTransEnabled == false)
                {
                    // Falls back to Adult when no age group can be read.
                    var ageGroup = _patientInformationFeature?.PatientAgeGroup ?? PatientAgeGroup.Adult;
                    if (BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.BinauralNoiseReductionBestFitPosition(environmentPosition, ageGroup))
                    {
                        destinationAdjustment.Position = true;
                    }
                }
            }

            destinationAdjustment.Enabled = orgEnabled;
        }
}
