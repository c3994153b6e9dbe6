/*
 * Applies best-fit defaults to the advanced environment classification settings of one hearing-aid
 * side, preset by preset. For each preset it first applies Piccolo-only noise reduction levels and
 * switching speeds, then sets levels by patient age group, and, when a partner instance for the
 * other side is present, turns on the enabled ear-to-ear switches. The other side's configuration,
 * feature and sub-service are read to decide whether binaural speech-in-noise reduction may be
 * used, and it is forced off when the tiers of the two sides differ. The sub-service declares that
 * it runs after the frequency translation sub-service, because it reads the frequency translation
 * setting of both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class AdvancedEnvironmentClassificationBestFitSubService : BestFitSubServiceBase
    {
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>
        /// Partner instance for the other ear; the code treats it as possibly null, and when it is
        /// null the ear-to-ear switches are skipped and the other side's frequency translation is
        /// not consulted.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly AdvancedEnvironmentClassificationBestFitSubService _otherSideAdvancedEnvironmentClassificationBestFitSubService;

        /// <summary>
        /// Compared by tier only; a null value counts as a tier mismatch in
        /// SetBinauralNoiseReduction.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IHearingAidConfiguration _otherSideHearingAidConfiguration;

        /// <summary>
        /// Optional; the other side's preset must have a binaural flag and a nonzero
        /// speech-in-noise level before this side's binaural reduction is set.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _otherSideAdvancedEnvironmentClassificationFeature;
        
        /// <summary>
        /// Read only in the adult path, to get the current environment of a preset.
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Optional; if frequency translation is on in a preset on either side, binaural reduction
        /// for that preset is left unchanged.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

        /// <summary>
        /// The feature and the firmware version must not be null, but the hearing-aid configuration
        /// is stored unchecked, even though its tier is read for every preset.
        /// </summary>
        public AdvancedEnvironmentClassificationBestFitSubService(IAdvancedEnvironmentClassificationFeature aecFeature, IHearingAidConfiguration hearingAidConfiguration,
                                                                  FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _advancedEnvironmentClassificationFeature = aecFeature.ThrowIfNull(nameof(aecFeature));
            _hearingAidConfiguration = hearingAidConfiguration;
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
        }

        /// <summary>
        /// The order matters: for non-adult patients the age-group step overwrites the machine and
        /// wind levels set by the Piccolo step, for example moving a flagship machine level of 3
        /// down to the closest enabled position to 0 for a patient under 5.
        /// </summary>
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            SetPiccoloSpecificAdjustments(presetIndex);
            InitializeFeaturePresetAdjustments(presetIndex, patientAgeGroup);

            // Disabled or missing ear-to-ear switches are left as they are.
            if (_otherSideAdvancedEnvironmentClassificationBestFitSubService != null)
            {
                TurnOnIfAvailable(_advancedEnvironmentClassificationFeature.IsMachineEarToEarEnabled);
                TurnOnIfAvailable(_advancedEnvironmentClassificationFeature.IsWindEarToEarEnabled);
                TurnOnIfAvailable(_advancedEnvironmentClassificationFeature.IsMusicEarToEarEnabled);
                TurnOnIfAvailable(_advancedEnvironmentClassificationFeature.IsAdvancedEnvironmentClassificationEarToEarEnabled);
            }
        }

        /// <summary>
        /// starNormalPresetIndex is passed only to the base implementation; each affected preset
        /// then gets the same single-preset pass.
        /// </summary>
        public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            base.ApplyBestFitAll(starNormalPresetIndex, affectedPresetIndexes, target, patientAgeGroup, bestFitSideContext, preferences);

            foreach (var presetIndex in affectedPresetIndexes)
            {
                ApplyBestFitSingle(presetIndex, target, patientAgeGroup, bestFitSideContext, preferences);
            }
        }
        
        /// <summary>
        /// The tier maps to a position: Flagship gives 3, HighEnd gives 2, and every other tier
        /// gives 1. These writes use SetPositionEvenIfDisabled, so unlike the age-group step they
        /// also change disabled adjustments.
        /// </summary>
        private void SetPiccoloSpecificAdjustments(int presetIndex)
        {
            if (!_firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return;
            }
            var aecFeaturePreset = _advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex];


            int noiseReductionPosition;
            if (_hearingAidConfiguration.Tier == Tier.Flagship)
            {
                noiseReductionPosition = 3;
            }
            else if (_hearingAidConfiguration.Tier == Tier.HighEnd)
            {
                noiseReductionPosition = 2;
            }
            else
            {
                noiseReductionPosition = 1;
            }

            // If the machine map lacks the tier position, the last entry of OrderedPositions is
            // used; for example HighEnd (2) with positions {0, 1} yields 1. The wind level gets
            // the tier position without this check.
            if(aecFeaturePreset.MachineGainReductionLevel != null && aecFeaturePreset.MachineGainReductionLevel.PositionMap.ContainsPosition(noiseReductionPosition))
            {
                aecFeaturePreset.MachineGainReductionLevel.SetPositionEvenIfDisabled(noiseReductionPosition);
            }
            else
            {
                aecFeaturePreset.MachineGainReductionLevel?.SetPositionEvenIfDisabled(aecFeaturePreset.MachineGainReductionLevel.PositionMap.OrderedPositions.Last());
            }
            aecFeaturePreset.WindGainReductionLevel?.SetPositionEvenIfDisabled(noiseReductionPosition);

            // The switching speeds and motion adaptation belong to the feature, not to a preset,
            // so every preset pass writes the same values again.
            _advancedEnvironmentClassificationFeature.MachineSwitchingSpeed?.SetPositionEvenIfDisabled(NoiseAdaptationSwitchingSpeed.Medium);
            _advancedEnvironmentClassificationFeature.WindSwitchingSpeed?.SetPositionEvenIfDisabled(NoiseAdaptationSwitchingSpeed.Medium);
            TurnOnIfAvailable(_advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled);
        }

        private void InitializeFeaturePresetAdjustments(int presetIndex, PatientAgeGroup patientAgeGroup)
        {
            var aecFeaturePreset = _advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex];
            var musicGainAdaptationStrength = aecFeaturePreset.MusicGainAdaptationStrength;
            // This must run before SetBnrIfAvailable: on a tier mismatch it disables the binaural
            // flag, so the later enabled check returns early.
            SetBinauralNoiseReduction(aecFeaturePreset);

            switch (patientAgeGroup)
            {
                case PatientAgeGroup.Adult:
                    var currentEnvironment = GetCurrentEnvironment(presetIndex);
                    SetAdjustmentToPosition(aecFeaturePreset.TransientNoiseReductionLevel, 3);
                    SetMnrIfAvailable(aecFeaturePreset.SpeechInNoiseGainReductionLevel, currentEnvironment);
                    SetBnrIfAvailable(presetIndex, patientAgeGroup, currentEnvironment, aecFeaturePreset);
                    if (musicGainAdaptationStrength != null)
                    {
                        // The map size picks the target: more than 3 positions gives 3, exactly 3
                        // gives 2, otherwise 1; SetAdjustmentToPosition then moves to the closest
                        // enabled position.
                        SetAdjustmentToPosition(musicGainAdaptationStrength, musicGainAdaptationStrength.PositionMap.Count > 3 ? 3 : musicGainAdaptationStrength.PositionMap.Count > 2 ? 2 : 1);
                    }
                    break;
                // Patients under 5 get position 0, children and adolescents get position 1, and
                // any other age group throws.
                case PatientAgeGroup.NonAdultBelow5:
                    InitializeAdvancedEnvironmentClassificationAdjustmentsToPositionForNonAdultPatient(aecFeaturePreset, position: 0);
                    break;
                case PatientAgeGroup.Adolescent:
                case PatientAgeGroup.Child:
                    InitializeAdvancedEnvironmentClassificationAdjustmentsToPositionForNonAdultPatient(aecFeaturePreset, position: 1);
                    break;
                default:
                    throw new NotSupportedException("Unknown patient age group for Best fit rules: " + patientAgeGroup);
            }
        }

        /// <summary>
        /// Returns early when frequency translation is on for this preset on either side, when the
        /// other side has no binaural flag or its speech-in-noise level is missing or 0, when this
        /// side's flag is missing or disabled, or when the environment is unsupported. Otherwise
        /// the position comes from the rule, by environment and age group.
        /// </summary>
        private void SetBnrIfAvailable(int presetIndex, PatientAgeGroup patientAgeGroup, EnvironmentName currentEnvironment, IAdvancedEnvironmentClassificationFeaturePreset advancedEnvironmentClassificationFeaturePreset)
        {
            if (_frequencyTranslationFeature?.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled.Position == true ||
                _otherSideAdvancedEnvironmentClassificationBestFitSubService?._frequencyTranslationFeature?.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled.Position == true)
            {
                return;
            }

            var otherSideKla = _otherSideAdvancedEnvironmentClassificationFeature?.FeaturePresets[presetIndex];

            var binauralSpeechInNoise = otherSideKla?.SpeechInNoiseGainReductionLevel;

            if (otherSideKla?.IsBinauralSpeechInNoiseGainReductionEnabled == null || binauralSpeechInNoise == null ||
                binauralSpeechInNoise.Position == 0)
            {
                return;
            }
            
            var isBinauralSpeechInNoiseGainReductionEnabled = advancedEnvironmentClassificationFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled;

            if (isBinauralSpeechInNoiseGainReductionEnabled == null || !isBinauralSpeechInNoiseGainReductionEnabled.Enabled)
            {
                return;
            }
            if (BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.UnsupportedEnvironments.Contains(currentEnvironment))
            {
                return;
            }
            
            isBinauralSpeechInNoiseGainReductionEnabled.Position =
                BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.BinauralNoiseReductionBestFitPosition(
                    currentEnvironment,
                    patientAgeGroup);
        }

        /// <summary>
        /// When the tiers differ, or the other side's configuration is absent, the flag is set to
        /// false, then the adjustment and its true position are both disabled. Nothing here enables
        /// it again when the tiers match.
        /// </summary>
        private void SetBinauralNoiseReduction(IAdvancedEnvironmentClassificationFeaturePreset featurePreset)
        {
            if (_hearingAidConfiguration.Tier != _otherSideHearingAidConfiguration?.Tier)
            {
                featurePreset.IsBinauralSpeechInNoiseGainReductionEnabled?.SetPositionEvenIfDisabled(false);

                if (featurePreset.IsBinauralSpeechInNoiseGainReductionEnabled != null)
                {
                    featurePreset.IsBinauralSpeechInNoiseGainReductionEnabled.Enabled = false;
                    featurePreset.IsBinauralSpeechInNoiseGainReductionEnabled.PositionMap[true].Enabled = false;
                }
            }
        }

        /// <summary>
        /// Assumes the environments feature is present and has an entry for presetIndex.
        /// </summary>
        private EnvironmentName GetCurrentEnvironment(int presetIndex)
        {
            return _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
        }

        /// <summary>
        /// The four levels move to the closest enabled position to the given value, and only if
        /// they are enabled, while the binaural flag is set to false even when it is disabled.
        /// </summary>
        private static void InitializeAdvancedEnvironmentClassificationAdjustmentsToPositionForNonAdultPatient(IAdvancedEnvironmentClassificationFeaturePreset advancedEnvironmentClassificationFeaturePreset, int position)
        {
            SetAdjustmentToPosition(advancedEnvironmentClassificationFeaturePreset.WindGainReductionLevel, position);
            SetAdjustmentToPosition(advancedEnvironmentClassificationFeaturePreset.MachineGainReductionLevel, position);
            SetAdjustmentToPosition(advancedEnvironmentClassificationFeaturePreset.SpeechInNoiseGainReductionLevel, position);
            SetAdjustmentToPosition(advancedEnvironmentClassificationFeaturePreset.TransientNoiseReductionLevel, position);

            var isBinauralSpeechInNoiseGainReductionEnabled = advancedEnvironmentClassificationFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled;
            if (isBinauralSpeechInNoiseGainReductionEnabled == null)
            {
                return;
            }
            isBinauralSpeechInNoiseGainReductionEnabled.SetPositionEvenIfDisabled(false);
        }

        /// <summary>
        /// Null or disabled adjustments are skipped; otherwise the closest enabled position to the
        /// request is chosen, so the requested value may not be the one that is set.
        /// </summary>
        private static void SetAdjustmentToPosition(IAdjustment<int> adjustment, int position)
        {
            if (adjustment == null || !adjustment.Enabled)
            {
                return;
            }

            adjustment.SetClosestEnabledPosition(position);
        }

        private static void TurnOnIfAvailable(IAdjustment<bool> adjustment)
        {
            if (adjustment != null && adjustment.Enabled)
            {
                adjustment.Position = true;
            }
        }

        /// <summary>
        /// Applies only when the level is enabled and the environment does not disable it.
        /// Streaming sets 0; other environments set 3 if the map contains it, otherwise the highest
        /// enabled position. Contains only checks presence, not whether 3 is enabled.
        /// </summary>
        private static void SetMnrIfAvailable(IAdjustment<int> speechInNoiseGainReductionLevel, EnvironmentName currentEnvironment)
        {
            if (speechInNoiseGainReductionLevel != null && speechInNoiseGainReductionLevel.Enabled && !SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule.DoesEnvironmentDisableAdjustment(currentEnvironment))
            {
                if (currentEnvironment == EnvironmentName.Streaming)
                {
                    speechInNoiseGainReductionLevel.Position = 0;
                }
                else
                {
                    speechInNoiseGainReductionLevel.Position = speechInNoiseGainReductionLevel.PositionMap.ContainsPosition(3)
                        ? 3
                        : speechInNoiseGainReductionLevel.PositionMap.FindMaxEnabledPosition();
                }
            }
        }

        /// <summary>
        /// A new array is built on each read; it orders this sub-service after the frequency
        /// translation sub-service.
        /// </summary>
        public override IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(FrequencyTranslationBestFitSubService) };
    }
}
