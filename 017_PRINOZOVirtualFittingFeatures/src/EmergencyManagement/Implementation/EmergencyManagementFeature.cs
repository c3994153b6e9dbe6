/*
 * Holds the emergency management adjustments and links them to each other, to user controls, to
 * the indicator speech language and to the other ear. The constructor creates the adjustments and,
 * when rules are allowed, makes sensitivity depend on the fall detection toggle. Monaural
 * resolution subscribes to user-control intent changes and ties fall detection to the speech
 * language. Binaural resolution mirrors fall detection to the other ear, and disconnect disposes
 * that mirror. With allowAdjustmentRules false the adjustments still exist, but no rule is
 * registered or applied.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation
{
    public class EmergencyManagementFeature : IEmergencyManagementFeature, IBinauralDependencyResolutionListener, IDependencyResolutionListener
    {
        #region fields

        private readonly bool _allowAdjustmentRules;
        /// <summary>
        /// Null until binaural resolution creates the mirror link, and null again after disconnect.
        /// </summary>
        private IDisposable _fallDetectionChangedChangedBinauralAdjustmentDependency;
        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;
        [NeedsDependency(Required = false)]
        private readonly IIndicatorsFeature _indicatorsFeature;
        [NeedsBinauralDependency(Required = false)]
        private readonly IEmergencyManagementFeature _otherSideEmergencyManagementFeature;

        #endregion

        #region construction
        public EmergencyManagementFeature(IPositionMap<bool> fallDetectionEnabledPositionMap,
                                          IPositionMap<bool> manualEmergencyManagementEnabledPositionMap,
                                          IPositionMap<FallDetectionSensitivity> fallDetectionSensitivityPositionMap,
                                          IPositionMap<int> emergencyMessageCancellationTimeoutPositionMap,
                                          IPositionMap<int> patientProfilePositionMap,
                                          IAdjustmentFactory adjustmentFactory,
                                          Logger logger,
                                          bool allowAdjustmentRules = true)
        {
            _allowAdjustmentRules = allowAdjustmentRules;
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            var logger1 = logger.BindCategory("EmergencyManagementFeature");

            IsFallDetectionEnabled = adjustmentFactory.CreateAdjustment(fallDetectionEnabledPositionMap, "IEmergencyManagementFeature", "IsFallDetectionEnabled", logger1);
            IsManualEmergencyManagementEnabled = adjustmentFactory.CreateAdjustment(manualEmergencyManagementEnabledPositionMap, "IEmergencyManagementFeature", "IsManualEmergencyManagementEnabled", logger1);
            FallDetectionSensitivity = adjustmentFactory.CreateAdjustment(fallDetectionSensitivityPositionMap, "IEmergencyManagementFeature", "FallDetectionSensitivity", logger1);
            EmergencyMessageCancellationTimeout = adjustmentFactory.CreateAdjustment(emergencyMessageCancellationTimeoutPositionMap, "IEmergencyManagementFeature", "EmergencyMessageCancellationTimeout", logger1);
            // Without a patient profile map the property stays null, so callers must test it.
            if (patientProfilePositionMap != null)
            {
                PatientProfile = adjustmentFactory.CreateAdjustment(patientProfilePositionMap, "IEmergencyManagementFeature", "PatientProfile", logger1);
            }

            if (_allowAdjustmentRules)
            {
                // Sensitivity is made dependent on the fall detection toggle through
                // EnableBasedOnBooleanAdjustmentRule; the returned handle is not stored.
                FallDetectionSensitivity.DependsOn(IsFallDetectionEnabled, EnableBasedOnBooleanAdjustmentRule<FallDetectionSensitivity>.Common);
            }
        }
        #endregion

        #region dependency resolution
        public void OnDependenciesResolved()
        {
            // User controls are optional; without them no intent events arrive, and the manual
            // emergency toggle is only changed directly.
            if (_userControlsFeature != null)
            {
                _userControlsFeature.IntentChanged += UserControls_IntentChanged;
            }

            RegisterEnableFallDetectionByIndicatorLanguageRule();
        }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_otherSideEmergencyManagementFeature != null && _allowAdjustmentRules)
            {
                // The mirror rule is wrapped with IgnoreWhenDeserializing and
                // IgnoreWhenAffectedAdjustmentDisabled, which narrow when a change on the other
                // ear is copied here.
                _fallDetectionChangedChangedBinauralAdjustmentDependency = IsFallDetectionEnabled.DependsOn(_otherSideEmergencyManagementFeature.IsFallDetectionEnabled,
                    MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled());
            }
        }

        public void OnBinauralDisconnectReferences()
        {
            // The link exists only when rules were allowed, so only then is it disposed and
            // cleared.
            if (_allowAdjustmentRules)
            {
                _fallDetectionChangedChangedBinauralAdjustmentDependency?.Dispose();
                _fallDetectionChangedChangedBinauralAdjustmentDependency = null;
            }

        }
        #endregion

        #region event handling
        private void UserControls_IntentChanged(object sender, IntentChangedEventArgs e)
        {
            if (_allowAdjustmentRules)
            {
                // The event carries both the old and the new function type, so the rule can tell
                // whether a control gained or lost HearingEmergency.
                ManualEmergencyDependsOnUserControlsRule.Apply(IsManualEmergencyManagementEnabled, e.OldUserControlFunctionType, e.NewUserControlFunctionType);
            }
        }
        #endregion

        #region Private methods
        private void RegisterEnableFallDetectionByIndicatorLanguageRule()
        {
            // The rule is skipped when there is no indicators feature, when it has no speech
            // language adjustment, or when rules are disallowed.
            if (_indicatorsFeature?.SpeechLanguageAdjustment == null || !_allowAdjustmentRules)
            {
                return;
            }

            IsFallDetectionEnabled.DependsOn(_indicatorsFeature.SpeechLanguageAdjustment, EnableFallDetectionByIndicatorLanguageRule.Common);
        }

        public IAdjustment<bool> IsFallDetectionEnabled { get; }
        public IAdjustment<bool> IsManualEmergencyManagementEnabled { get; }
        public IAdjustment<FallDetectionSensitivity> FallDetectionSensitivity { get; }
        public IAdjustment<int> EmergencyMessageCancellationTimeout { get; }
        public IAdjustment<int> PatientProfile { get; }

        #endregion
    }
}
