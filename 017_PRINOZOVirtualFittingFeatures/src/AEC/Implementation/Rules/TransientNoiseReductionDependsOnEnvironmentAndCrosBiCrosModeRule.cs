/*
 * Recomputes the transient noise reduction level of one preset whenever the environment changes.
 * The work is delegated to
 * AdvancedEnvironmentClassificationFeaturePreset.UpdateTransientNoiseReductionLevel, which
 * receives the preset index, the new environment, the ear-to-ear phone streaming position, the
 * patient age group and the environments, AEC and CROS features. Deserialized changes are dropped
 * unless a preset movement is in progress. The last argument tells the shared routine whether the
 * change is live.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    public class TransientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule :
        IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;
        private readonly ICrosFeature _crosFeature;
        /// <summary>
        /// Identifies which preset the shared routine updates; passed as given without checks.
        /// </summary>
        private readonly int _presetIndex;
        private readonly IPresetMovementListenerPreset _presetMovementListenerPreset;
        private readonly IPatientInformationFeature _patientInformationFeature;

        public TransientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule(int presetIndex,
            IEnvironmentsFeature environmentsFeature,
            IAdvancedEnvironmentClassificationFeature aecFeature,
            IAudioInputFeaturePreset audioInputFeaturePreset,
            ICrosFeature crosFeature,
            IPresetMovementListenerPreset presetMovementListenerPreset,
            IPatientInformationFeature patientInformationFeature)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _aecFeature = aecFeature.ThrowIfNull(nameof(aecFeature));
            // Not null-checked; when this preset or its Ear2EarPhoneStreamingMode is null, the
            // shared routine receives a null streaming mode.
            _audioInputFeaturePreset = audioInputFeaturePreset;
            // Not null-checked; handed to the shared routine as is.
            _crosFeature = crosFeature;
            _presetIndex = presetIndex;
            _presetMovementListenerPreset = presetMovementListenerPreset.ThrowIfNull(nameof(presetMovementListenerPreset));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment,
            PositionChangedEventArgs<EnvironmentName> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            // Sanity Checks
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Only do when starting preset movement and changes are NOT from deserializing
            if (!_presetMovementListenerPreset.IsPresetMovementInProgress && positionChangeInfo.IsDeserializing)
            {
                // Deserialized values are left as loaded unless a preset movement is running.
                return;
            }

            // Setup
            var environmentName = changingAdjustment.Position;
            // Past the gate this can only be true while a preset movement is in progress.
            var isDeserializing = positionChangeInfo.IsDeserializing;
            // The shared routine gets !isDeserializing, so during a preset movement a deserialized
            // change is passed on with that flag set to false.
            var transientNoiseReductionAdjustment = affectedAdjustment;

            // Calls common processing to update TNR adjustment based on program feature preset data
            // And more recent settings of the environment name and the patient age group
            AdvancedEnvironmentClassificationFeaturePreset.UpdateTransientNoiseReductionLevel(
                _presetIndex,
                transientNoiseReductionAdjustment, environmentName,
                _audioInputFeaturePreset?.Ear2EarPhoneStreamingMode?.Position,
                _patientInformationFeature.PatientAgeGroup,
                _environmentsFeature,
                _aecFeature,
                _crosFeature,
                !isDeserializing
            );
        }
    }
}
