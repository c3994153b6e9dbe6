/*
 * Applies best-fit defaults for directionality and feedback cancellation to one preset of one
 * side. ApplyBestFitSingle may first set directional switching on one firmware platform, then
 * turns on ear-to-ear directionality when a partner side exists, then sets the preset's
 * directionality mode, low-frequency roll-off, Dnn defaults and feedback cancellation mode. The
 * directionality and feedback cancellation features are optional dependencies, so every step
 * tolerates their absence and mostly writes only enabled adjustments. The Meco feature is required
 * and is read only for adult patients.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Best-fit sub-service whose per-preset work is driven by the patient age group; any group
    /// other than the four handled ones throws before the Dnn and feedback steps run.
    /// </summary>
    public class DirectionalityAndFeedbackBestFitSubService : BestFitSubServiceBase
    {
        /// <summary>
        /// Instance for the other ear; it is used only as a presence check, so a non-null value
        /// means the fitting is binaural.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly DirectionalityAndFeedbackBestFitSubService _otherSideDirectionalityAndFeedbackBestFitSubService;
        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeature _directionalityFeature;
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;
        /// <summary>
        /// Selects the platform-specific directional switching step; the constructor rejects null
        /// with ThrowIfNull.
        /// </summary>
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public DirectionalityAndFeedbackBestFitSubService(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
        }

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Only on this platform, directional switching is written even while its adjustment is
            // disabled; the null-conditionals skip it when the feature or adjustment is missing.
            if (_firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                _directionalityFeature?.DirectionalSwitching?.SetPositionEvenIfDisabled(1);
            }

            // Feature-wide settings go first, then the preset-level settings for presetIndex.
            InitializeFeatureAdjustments();
            InitializeFeaturePresetAdjustments(presetIndex, patientAgeGroup);
        }

        private void InitializeFeatureAdjustments()
        {
            // Ear-to-ear directionality needs both a partner side and the directionality feature;
            // for a monaural fitting this step does nothing.
            if (_otherSideDirectionalityAndFeedbackBestFitSubService != null && _directionalityFeature != null)
            {
                TurnOnIfAvailable(_directionalityFeature.IsDirectionalityEarToEarEnabled);
            }
        }

        private void InitializeFeaturePresetAdjustments(int presetIndex, PatientAgeGroup patientAgeGroup)
        {
            // Stays null when the directionality feature is absent; each helper below returns
            // early on a null preset.
            var directionalityFeaturePreset = _directionalityFeature?.FeaturePresets[presetIndex];

            switch (patientAgeGroup)
            {
                case PatientAgeGroup.Adult:
                    // Read even when directionality is absent, because the Meco feature is a
                    // required dependency; it decides the music branch of the adult mode choice.
                    var isDedicatedMusicEnabled = _mecoFeature.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled();
                    InitializeDirectionalityModeForAdultPatient(directionalityFeaturePreset, isDedicatedMusicEnabled);
                    InitializeDirectionalityLowFrequencyRollOffToOff(directionalityFeaturePreset);
                    break;

                case PatientAgeGroup.PediatricPreSchoolNormal:
                case PatientAgeGroup.PediatricPreSchoolBuffered:
                case PatientAgeGroup.PediatricSchoolAgeNormal:
                    InitializeDirectionalityModeForPediatricPatient(directionalityFeaturePreset);
                    InitializeDirectionalityLowFrequencyRollOffToOff(directionalityFeaturePreset);
                    break;

                default:
                    // Throwing here skips the Dnn reset and the feedback cancellation step for
                    // this preset.
                    throw new System.NotSupportedException($"Unknown patient age group for Best fit rules: {patientAgeGroup.ToString()}");
            }

            // The default spatial-awareness position comes only from presets that also implement
            // the internal-access interface; other presets get no Dnn reset at all.
            if (_directionalityFeature != null && directionalityFeaturePreset is IDirectionalityFeaturePresetInternalAccess directionalityFeaturePresetInternalAccess)
            {
                directionalityFeaturePreset.ResetDnnDirectionalityToDefaultPosition();
                directionalityFeaturePreset.IsDnnBasedSpatialAwarenessEnabled?.TrySetPosition(directionalityFeaturePresetInternalAccess.GetDefaultDnnBasedSpatialAwarenessPosition(ignoreFrequencyTranslation: true));
            }

            InitializeFeedbackCancellationModeToAdaptive(presetIndex);
        }

        private static void InitializeDirectionalityLowFrequencyRollOffToOff(IDirectionalityFeaturePreset directionalityFeaturePreset)
        {
            var directionalityLowFrequencyRollOffModeAdjustment = directionalityFeaturePreset?.LowFrequencyRollOffMode;
            // Missing or disabled roll-off adjustments are left unchanged rather than forced.
            if (directionalityLowFrequencyRollOffModeAdjustment == null || !directionalityLowFrequencyRollOffModeAdjustment.Enabled)
            {
                return;
            }

            directionalityLowFrequencyRollOffModeAdjustment.Position = LowFrequencyRollOffMode.Off;
        }

        private void InitializeFeedbackCancellationModeToAdaptive(int presetIndex)
        {
            var feedbackCancellationFeaturePreset = _feedbackCancellationFeature?.FeaturePresets[presetIndex];
            var feedbackCancellationModeAdjustment = feedbackCancellationFeaturePreset?.FeedbackCancellationMode;
            // The mode is refreshed through the preset's own UpdateFeedbackCancellationMode, and
            // only when the mode adjustment exists and is enabled.
            if (feedbackCancellationModeAdjustment != null && feedbackCancellationModeAdjustment.Enabled)
            {
                feedbackCancellationFeaturePreset.UpdateFeedbackCancellationMode();
            }
        }

        /// <summary>
        /// Picks the mode in priority order: dedicated music gives Omni, otherwise Adaptive if the
        /// position map has it, then Dynamic, then Omni. Example: no music and a map holding only
        /// Dynamic and Omni gives Dynamic.
        /// </summary>
        private static void InitializeDirectionalityModeForAdultPatient(IDirectionalityFeaturePreset directionalityFeaturePreset, bool isDedicatedMusic)
        {
            var directionalitModeAdjustment = directionalityFeaturePreset?.DirectionalityMode;
            if (directionalitModeAdjustment == null || !directionalitModeAdjustment.Enabled)
            {
                return;
            }
            
            if (isDedicatedMusic)
            {
                directionalitModeAdjustment.Position = DirectionalityMode.Omni;
            }
            else if (directionalitModeAdjustment.PositionMap.ContainsPosition(DirectionalityMode.Adaptive))
            {
                directionalitModeAdjustment.Position = DirectionalityMode.Adaptive;
            }
            else if (directionalitModeAdjustment.PositionMap.ContainsPosition(DirectionalityMode.Dynamic))
            {
                directionalitModeAdjustment.Position = DirectionalityMode.Dynamic;
            }
            else
            {
                directionalitModeAdjustment.Position = DirectionalityMode.Omni;
            }

            // The preset is non-null here, since the mode adjustment was found through it.
            // Immersion is reached only when the mode adjustment is enabled, and is then cleared
            // even if its own adjustment is disabled.
            var isImmersionDirectionalityEnabledAdjustment = directionalityFeaturePreset.IsImmersionDirectionalityEnabled;
            if (isImmersionDirectionalityEnabledAdjustment == null)
            {
                return;
            }

            isImmersionDirectionalityEnabledAdjustment.SetPositionEvenIfDisabled(false);
        }

        /// <summary>
        /// Pediatric presets always get Omni when the mode adjustment is present and enabled;
        /// immersion is not touched.
        /// </summary>
        private static void InitializeDirectionalityModeForPediatricPatient(IDirectionalityFeaturePreset directionalityFeaturePreset)
        {
            var directionalitModeAdjustment = directionalityFeaturePreset?.DirectionalityMode;
            if (directionalitModeAdjustment == null || !directionalitModeAdjustment.Enabled)
            {
                return;
            }

            directionalitModeAdjustment.Position = DirectionalityMode.Omni;
        }

        /// <summary>
        /// Does nothing for a null or disabled adjustment, so unsupported hardware keeps its
        /// current value.
        /// </summary>
        private static void TurnOnIfAvailable(IAdjustment<bool> adjustment)
        {
            if (adjustment != null && adjustment.Enabled)
            {
                adjustment.Position = true;
            }
        }
    }
}
