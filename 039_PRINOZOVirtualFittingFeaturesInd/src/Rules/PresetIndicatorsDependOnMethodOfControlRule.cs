using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Rule disabling Speech indications of environment programs in cases where Telecaps environment is selected in a telephone environment,
    /// Patient Age is Young Child or School Age, and if Remote trigger or E2E telecaps is configured.
    /// </summary>
    public class PresetIndicatorsDependOnMethodOfControlRule
    {
        /// <summary>Indicators feature</summary>
        private readonly IIndicatorsFeature _indicatorsFeature;

        /// <summary>Helper class for detecting movements.</summary>
        private readonly IPresetMovementListener _presetMovementListener;

        /// <summary>Hearing aid configuration</summary>
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>Environments feature</summary>
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>PatientInformation feature</summary>
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>UserControls feature</summary>
        private readonly IUserControlsFeature _userControlsFeature;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="indicatorsFeature">Indicators feature</param>
        /// <param name="presetMovementListener">Helper class for detecting movements</param>
        /// <param name="hearingAidConfiguration">Hearing aid configuration</param>
        /// <param name="environmentsFeature">Environments feature</param>
        /// <param name="patientInformationFeature">PatientInformation feature</param>
        /// <param name="userControlsFeature">UserControls feature</param>
        public PresetIndicatorsDependOnMethodOfControlRule(
            IIndicatorsFeature indicatorsFeature,
            IPresetMovementListener presetMovementListener, 
            IHearingAidConfiguration hearingAidConfiguration,
            IEnvironmentsFeature environmentsFeature,
            IPatientInformationFeature patientInformationFeature,
            IUserControlsFeature userControlsFeature = null)
        {
            // The user controls feature is the only optional dependency; every other one is
            // required.
            _indicatorsFeature = indicatorsFeature.ThrowIfNull("indicatorsFeature");
            _presetMovementListener = presetMovementListener.ThrowIfNull("presetMovementListener");
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull("hearingAidConfiguration");
            _environmentsFeature = environmentsFeature.ThrowIfNull("environmentsFeature");
            _patientInformationFeature = patientInformationFeature.ThrowIfNull("patientInformationFeature");
            _userControlsFeature = userControlsFeature;
        }
        
        /// <summary>
        /// Relevant user control functions
        /// </summary>
        public static IEnumerable<UserControlFunctionType> RelevantUserControlFunctions { get; } = new List<UserControlFunctionType>()
        {
            UserControlFunctionType.SyncTelecoil,
            UserControlFunctionType.E2E,
            UserControlFunctionType.RemoteTrigger
        };

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="enable">Value: true if a Remote trigger or E2E telecaps has been configured, otherwise false</param>
        /// <param name="isDeserializing">True if deserialization is in progress</param>
        public void ApplyUserControl(bool enable, bool isDeserializing)
        {
            // This is an iterator. It is enumerated three times below, and each pass re-reads the
            // presets and their current positions.
            IEnumerable<(IIndicator indicator, EnvironmentName environment)> presetIndicatorsAndAssociatedEnvironments = GetAllPresetIndicatorsAndAssociatedEnvironments();

            // Note: case without such indicators is intentionally skipped by these two, because All on empty lists returns true
            bool enableOrDisableByDefaultNonTelephonePresetSpeechIndicator = presetIndicatorsAndAssociatedEnvironments
                    .Where(x => x.indicator.Enabled.Enabled && !IsTelephoneRelatedOrPatientConfiguredEnvironment(x.environment))
                    .Select(x => x.indicator)
                    .All(x => x.Enabled.Position);

            // The telephone group value is computed before any indicator is changed, so changes
            // made in the loop do not alter the default that is shared by the group.
            bool enableOrDisableByDefaultTelephonePresetSpeechIndicator = presetIndicatorsAndAssociatedEnvironments
                .Where(x => x.indicator.Enabled.Enabled && x.environment.IsTelephoneRelatedEnvironment)
                .Select(x => x.indicator)
                .All(x => x.Enabled.Position);
                  
            // Preset indicators on disabled environments are always forced off, whatever the value
            // of enable.
            foreach (var (indicator, presetEnvironment) in presetIndicatorsAndAssociatedEnvironments)
            {
                if (presetEnvironment.IsDisabledEnvironment)
                {
                    Apply(false, false, indicator, presetEnvironment);
                }
                else if (enable != indicator.Enabled.Enabled)
                {
                    // An indicator is toggled only when the requested state agrees with what its
                    // own environment allows. For example, with enable=false a telephone preset,
                    // which is always allowed, stays as it is.
                    if (enable == CanEnablePresetIndicator(presetEnvironment))
                    {
                        // When a preset movement is in progress the change is treated as a live
                        // edit, so the child-age override in Apply still runs.
                        bool applyDeserializing = isDeserializing && !_presetMovementListener.IsPresetMovementInProgress;
                        bool? overridePositionAfterEnabling = default;

                        // Here we are handling a special case for which normally enabling an indicator would provide expected behavior but not in this case.
                        // Namely, if environment is Telephone or Patient Configured then we want to enable all indicators with the same default state as other
                        // indicators of that environment group and not with their own default as tools that mask feedback indicator for certain environments
                        // might have turned older indicators disabled by default. This behavior can be changed if needed but
                        // other parts of Noah might depend on this behavior to be like this (which was the behavior prior to any reworks).
                        if (!IsTelephoneRelatedOrPatientConfiguredEnvironment(presetEnvironment))
                        {
                            // Patient-configured environments match neither branch, so they keep
                            // the indicator's own default position.
                            overridePositionAfterEnabling = enableOrDisableByDefaultNonTelephonePresetSpeechIndicator;
                        }
                        else if (presetEnvironment.IsTelephoneRelatedEnvironment)
                        {
                            overridePositionAfterEnabling = enableOrDisableByDefaultTelephonePresetSpeechIndicator;
                        }

                        Apply(enable, applyDeserializing, indicator, presetEnvironment, overridePositionAfterEnabling);
                    }
                }
            }
        }

        /// <summary>
        /// Applies force defaults
        /// </summary>
        public void ApplyForceDefaults()
        {
            // Every preset is reset to what its environment allows, without the deserializing
            // flag, so the age rule is applied too.
            foreach (var (indicator, presetEnvironment) in GetAllPresetIndicatorsAndAssociatedEnvironments())
            {
                Apply(
                    enable: CanEnablePresetIndicator(presetEnvironment), 
                    isDeserializing: false, 
                    indicator: indicator, 
                    environment: presetEnvironment);
            }
        }

        /// <summary>
        /// Applies needed changes to an indicator.
        /// </summary>
        /// <param name="enable">True to enable an indicator, otherwise false</param>
        /// <param name="isDeserializing">True if deserialization is in progress</param>
        /// <param name="indicator">Indicator to change</param>
        /// <param name="environment">Environment name for indicator</param>
        /// <param name="overridePositionAfterEnabling">Override for indicator phrase after enabling state is set to <paramref name="enable"/></param>
        private void Apply(bool enable, bool isDeserializing, IIndicator indicator, EnvironmentName environment, bool? overridePositionAfterEnabling = default)
        {
            var patientAgeGroup = _patientInformationFeature.PatientAgeGroup;

            // The state is set before the position overrides, because a position written while the
            // indicator is still disabled could be lost or rejected.
            indicator.SetEnabledAdjustmentPositionAndState(enable, isDeserializing);

            // The group override applies only when enabling; a disabled indicator keeps whatever
            // position it had.
            if (enable && overridePositionAfterEnabling.HasValue)
            {
                indicator.Enabled.Position = overridePositionAfterEnabling.Value;
            }

            // For young children and school-age patients, ordinary environments get the phrase
            // turned off by default. Telephone and patient-configured environments are exempt, and
            // loading never changes a stored choice.
            if (enable && !isDeserializing && !IsTelephoneRelatedOrPatientConfiguredEnvironment(environment))
            {
                if (patientAgeGroup == PatientAgeGroup.YoungChild || patientAgeGroup == PatientAgeGroup.SchoolAge)
                {
                    indicator.Enabled.Position = false;
                }
            }
        }

        /// <summary>
        /// Checks if can enable a preset indicator without affecting any other preset.
        /// </summary>
        /// <param name="environment">Environment name for indicator</param>
        private bool CanEnablePresetIndicator(EnvironmentName environment)
        {
            if (environment.IsDisabledEnvironment)
            {
                return false;
            }

            // Telephone and patient-configured presets can always be enabled, without needing any
            // remote switching method.
            if (environment.IsTelephoneRelatedEnvironment || environment == EnvironmentName.PatientConfigured)
            {
                return true;
            }

            // HasFlag checks each capability bit on its own, so having either one counts as
            // paired.
            var isPairedWithPhone = _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothLe) || _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.MagicKey);
            var todRemoteControlEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position ?? false;
            // Without a user controls feature, every user-control route evaluates to false,
            // leaving phone pairing as the only source of true.
            var relevantUserControlsEnabled = _userControlsFeature != null && RelevantUserControlFunctions.Any(uc => _userControlsFeature.IsUserControlTypeEnabled(uc));
            var e2eMemoryFunctionEnabled = _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Memory) ?? false;

            return isPairedWithPhone || relevantUserControlsEnabled || e2eMemoryFunctionEnabled || todRemoteControlEnabled;
        }

        /// <summary>
        /// Gets all preset indicators and their associated environments
        /// </summary>
        private IEnumerable<(IIndicator indicator, EnvironmentName environment)> GetAllPresetIndicatorsAndAssociatedEnvironments()
        {
            foreach (var memoryPreset in _indicatorsFeature.FeaturePresets)
            {
                // Presets that have no memory-change indicator are skipped.
                if (memoryPreset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var presetIndicator))
                {
                    // This assumes the environments feature has a preset at every index the
                    // indicators feature uses.
                    var presetEnvironment = _environmentsFeature.FeaturePresets[memoryPreset.PresetIndex].Environment.Position;
                    yield return (presetIndicator, presetEnvironment);
                }
            }
        }

        /// <summary>
        /// True if environment is telephone related, e.g. Telephone or Telephone Ear M, or patient configured
        /// </summary>
        /// <param name="environment">Environment name</param>
        private static bool IsTelephoneRelatedOrPatientConfiguredEnvironment(EnvironmentName environment)
        {
            return environment.IsTelephoneRelatedEnvironment || environment == EnvironmentName.PatientConfigured;
        }
    }
}
