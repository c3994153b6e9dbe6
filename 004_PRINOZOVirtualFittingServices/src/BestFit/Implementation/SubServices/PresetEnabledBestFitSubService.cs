/*
 * Applies age-group rules to which memories take part in preset rotation during best fit.
 * ApplyBestFitSingle passes on only the patient age group, so the preset index has no effect on
 * which rotation flags are written. Memory four follows the age group, with Unknown leaving it as
 * it is. The custom memory is taken out of rotation for every supported group, but each write
 * happens only when its adjustment exists and is enabled.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using System;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class PresetEnabledBestFitSubService : BestFitSubServiceBase, IPresetEnabledBestFitSubService
    {
        /// <summary>
        /// Optional; when null, both setters return without writing.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPresetEnabledFeature _presetEnabledFeature;


        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            InitializeFeatureAdjustments(patientAgeGroup);
        }

        private void InitializeFeatureAdjustments(PatientAgeGroup patientAgeGroup)
        {
            // Unknown leaves memory four as it is. Child and Teen take it out of the rotation, and
            // Adult puts it in. Any other value throws, so a new age group must be added here.
            switch (patientAgeGroup)
            {
                case PatientAgeGroup.Unknown:
                    break;
                case PatientAgeGroup.Child:
                    SetIncludeMemoryFourInRotationAdjustment(false);
                    break;
                case PatientAgeGroup.Teen:
                    SetIncludeMemoryFourInRotationAdjustment(false);
                    break;
                case PatientAgeGroup.Adult:
                    SetIncludeMemoryFourInRotationAdjustment(true);
                    break;
                default:
                    throw new NotSupportedException($"Unknown patient age group for Pediatric Best fit rules: {patientAgeGroup.ToString()}");
            }

            // Runs after the switch for every age group that does not throw, Unknown included.
            SetIncludeCustomMemoryInRotationAdjustment(false);
        }

        /// <summary>
        /// The value is dropped without error when the feature or the adjustment is missing or the
        /// adjustment is disabled.
        /// </summary>
        private void SetIncludeMemoryFourInRotationAdjustment(bool value)
        {
            if (_presetEnabledFeature?.IsPresetFourInRotation?.Enabled ?? false)
            {
                _presetEnabledFeature.IsPresetFourInRotation.Position = value;
            }
        }

        /// <summary>
        /// Same guard as the memory-four setter, applied to the custom preset's rotation flag.
        /// </summary>
        private void SetIncludeCustomMemoryInRotationAdjustment(bool value)
        {
            if (_presetEnabledFeature?.IsCustomPresetInRotation?.Enabled ?? false)
            {
                _presetEnabledFeature.IsCustomPresetInRotation.Position = value;
            }
        }
    }
}
