/*
 * Decides, for each indicator preset, whether its memory change indicator is enabled and what its
 * position is. Apply first treats the call as deserializing only when no preset movement is in
 * progress, and reads the patient age group. It then walks the indicator presets. Disabled
 * environments, and telephone-related environments for the two pediatric age groups, force the
 * indicator off. Otherwise connectivity and user control settings decide whether it is enabled.
 * Outside deserialization, its position follows whether the patient is adult or senior. The user
 * controls feature is optional, and when it is null every check that depends on it counts as
 * false.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using System.Linq;

    using PRINOZO.Common.Extensions.System;

    public partial class EnableMemoryChangeIndicatorsRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;

        private readonly IPresetMovementListener _presetMovementListener;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        private readonly IEnvironmentsFeature _environmentsFeature;

        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// May be null. ShouldEnableBasedOnDependencies then treats touch tone, user control and
        /// other-side memory checks as false.
        /// </summary>
        private readonly IUserControlsFeature _userControlsFeature;

        /// <summary>
        /// Every dependency except the user controls feature is passed through ThrowIfNull.
        /// </summary>
        public EnableMemoryChangeIndicatorsRule(
            IIndicatorsFeature indicatorsFeature,
            IPresetMovementListener presetMovementListener,
            IHearingAidConfiguration hearingAidConfiguration,
            IEnvironmentsFeature environmentsFeature,
            IPatientInformationFeature patientInformationFeature,
            IUserControlsFeature userControlsFeature = null)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _presetMovementListener = presetMovementListener.ThrowIfNull(nameof(presetMovementListener));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
            _userControlsFeature = userControlsFeature;
        }

        public void Apply(bool isDeserializing = false, bool shouldEnableCustomAndStreamingIndicators = false)
        {
            // Example: with isDeserializing true while a preset move is in progress, the result is
            // false, so positions are recalculated as they would be for a live change.
            var isDeserializingCalculated = isDeserializing && !_presetMovementListener.IsPresetMovementInProgress;
            var patientAgeGroup = _patientInformationFeature.PatientAgeGroup;

            UpdateIndicatorsState(patientAgeGroup, isDeserializingCalculated, shouldEnableCustomAndStreamingIndicators);
        }

        private void UpdateIndicatorsState(PatientAgeGroup patientAgeGroup, bool isDeserializingCalculated, bool shouldEnableCustomAndStreamingIndicators)
        {
            foreach (var indicatorPreset in _indicatorsFeature.FeaturePresets)
            {
                // Presets without a MemoryChange indicator are skipped.
                if (!indicatorPreset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var indicator))
                {
                    continue;
                }

                // The environment is looked up by the indicator preset's PresetIndex, so the
                // environments feature must hold a preset at every such index.
                var environment = _environmentsFeature.FeaturePresets[indicatorPreset.PresetIndex].Environment.Position;
                if (environment.IsDisabledEnvironment || (environment.IsTelephoneRelatedEnvironment
                    && (patientAgeGroup == PatientAgeGroup.PediatricAdaptive
                    || patientAgeGroup == PatientAgeGroup.PediatricOneTouch)))
                {
                    //Hide Memory Change indicator in disabled environments and for Pediatric patients in telephone related environments
                    indicator.SetEnabledAdjustmentPositionAndState(false, false);
                }
                else
                {
                    var shouldIndicatorBeEnabled = ShouldEnableBasedOnDependencies(environment);
                    // Enablement is rewritten only when it differs from the current state.
                    if (indicator.Enabled.Enabled != shouldIndicatorBeEnabled)
                    {
                        indicator.SetEnabledAdjustmentPositionAndState(shouldIndicatorBeEnabled, isDeserializingCalculated);
                    }

                    // Because && binds tighter than ||, the grouped part is true for any
                    // environment other than Streaming or PatientConfigured, and true for those
                    // two only when shouldEnableCustomAndStreamingIndicators is set.
                    // Telephone-related environments never get their position set here.
                    if (shouldIndicatorBeEnabled && !isDeserializingCalculated && !environment.IsTelephoneRelatedEnvironment
                        && (environment != EnvironmentName.Streaming && environment != EnvironmentName.PatientConfigured || shouldEnableCustomAndStreamingIndicators))
                    {
                        // Adult or Senior gives true. Any other age group that reaches here stays
                        // enabled but gets position false.
                        indicator.Enabled.Position = patientAgeGroup == PatientAgeGroup.Adult || patientAgeGroup == PatientAgeGroup.Senior;
                    }
                }
            }
        }

        /// <summary>
        /// Telephone-related, Streaming and PatientConfigured environments always enable the
        /// indicator. Otherwise any one of these enables it: proprietary or mobile Bluetooth
        /// connectivity, an enabled function from UserControlFunctionsThatImpactMemoryIndicators,
        /// the other-side memory E2E function, or the touch tone remote control.
        /// </summary>
        private bool ShouldEnableBasedOnDependencies(EnvironmentName environment)
        {
            if (environment.IsTelephoneRelatedEnvironment || environment == EnvironmentName.Streaming || environment == EnvironmentName.PatientConfigured)
            {
                return true;
            }

            var isAudioStreamingSupported = _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ProprietaryAudioStreaming)
                                            || _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile);
            var isTouchTunePreferenceEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position ?? false;

            // The null check comes first because the lambda dereferences _userControlsFeature
            // directly.
            var isUserControlMemoryChangeEnabled = _userControlsFeature != null && UserControlFunctionsThatImpactMemoryIndicators.Any(uc => _userControlsFeature.IsUserControlTypeEnabled(uc));

            var isOtherSideMemoryChangeEnabled = _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Memory) ?? false;

            return isAudioStreamingSupported || isUserControlMemoryChangeEnabled || isOtherSideMemoryChangeEnabled || isTouchTunePreferenceEnabled;
        }
    }
}
