/*
 * Applies best-fit defaults to the Meco feature's expansion and fast-compressor-gain adjustments
 * for a preset, using that preset's environment from the environments feature and the patient age
 * group. ApplyBestFitAll runs the base pass and then repeats the single-preset fit for each
 * affected preset. The expansion rules are public and static, and the overload that takes an
 * adjustment directly can set any expansion adjustment, with an optional caller-chosen default.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// manages the BestFit portion of the <see cref="MecoFeature"/>
    /// </summary>
    public class MecoBestFitSubService : BestFitSubServiceBase
    {
        /// <summary>
        /// All three dependencies are required and injected; the firmware configuration only
        /// supplies the Piccolo flag used for expansion.
        /// </summary>
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

		[NeedsDependency]
		private readonly IEnvironmentsFeature _environmentsFeature;

		[NeedsDependency]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>
        /// Runs the best fit for a individual preset for a single target and applies it to that presets
        /// </summary>
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
			// One environment read drives both the expansion and fast compressor rules for this
			// preset.
			var environmentName = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;

	        BestFitExpansion(presetIndex, _mecoFeature, environmentName, patientAgeGroup, _firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());
            BestFitFastCompressor(_mecoFeature.FeaturePresets[presetIndex], environmentName);

        }

        /// <summary>
        /// Runs the best fit for all Meco preset for a single target and applies it to each preset
        /// </summary>
        public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Base pass first, then each affected preset is fitted on its own through
            // ApplyBestFitSingle.
            base.ApplyBestFitAll(starNormalPresetIndex, affectedPresetIndexes, target, patientAgeGroup, bestFitSideContext, preferences);

            foreach (var index in affectedPresetIndexes)
            {
                ApplyBestFitSingle(index, target, patientAgeGroup, bestFitSideContext, preferences);
            }
        }

        /// <summary>
        /// Resolves the preset's Expansion adjustment and defers to the overload below.
        /// </summary>
        public static void BestFitExpansion(int presetIndex, IMecoFeature mecoFeature, EnvironmentName environmentName, PatientAgeGroup patientAgeGroup, bool isPiccolo, int? explicitExpansionPosition = null)
        {
            BestFitExpansion(mecoFeature.FeaturePresets[presetIndex].Expansion, environmentName, patientAgeGroup, isPiccolo, explicitExpansionPosition);
        }

        /// <summary>
        /// Age group outranks environment: Preschooler and Kindergarten get 0 and ElementarySchool
        /// gets 1 whatever the environment. Otherwise Theatre gives 0, Music the closest enabled to
        /// 2 on Piccolo or 3 elsewhere, telecoil 3, and anything else the explicit position if
        /// given, else 2 on Piccolo or 3. For example, a Normal patient in Music on Piccolo gets
        /// the enabled position nearest 2, and explicitExpansionPosition is ignored there.
        /// </summary>
        public static void BestFitExpansion(IAdjustment<int> expansionAdjustment, EnvironmentName environmentName, PatientAgeGroup patientAgeGroup, bool isPiccolo, int? explicitExpansionPosition = null)
        {
            if (patientAgeGroup == PatientAgeGroup.Preschooler || patientAgeGroup == PatientAgeGroup.Kindergarten)
            {
                // The age-group and Theatre values are written directly, not snapped to an enabled
                // position.
                expansionAdjustment.Position = 0;
            }
            else if (patientAgeGroup == PatientAgeGroup.ElementarySchool)
            {
                expansionAdjustment.Position = 1;
            }
            else if (environmentName == EnvironmentName.Theatre)
            {
                expansionAdjustment.Position = 0;
            }
            else if (environmentName == EnvironmentName.Music)
            {
                expansionAdjustment.SetClosestEnabledPosition(isPiccolo ? 2 : 3);
            }
            else if (environmentName.IsTelecoilEnvironment)
            {
                expansionAdjustment.SetClosestEnabledPosition(3);
            }
            else
            {
                var defaultPosition = explicitExpansionPosition != null ? explicitExpansionPosition.Value : isPiccolo ? 2 : 3;
                expansionAdjustment.SetClosestEnabledPosition(defaultPosition);
            }
                

        }

        /// <summary>
        /// Does nothing when the preset has no fast compressor gain. Music gets 0, and other
        /// environments choose by map size, so a three-position map gets 1 and a five-position map
        /// gets 2.
        /// </summary>
        private static void BestFitFastCompressor(IMecoFeaturePreset mecoFeaturePreset, EnvironmentName environmentName)
        {
            if (mecoFeaturePreset.FastCompressorGain == null)
                return;

            int position;
            if (environmentName != EnvironmentName.Music)
            {
                // 1 or 2, 2 is middle if 4 or more positions
                position = mecoFeaturePreset.FastCompressorGain.PositionMap.Count >= 4 ? 2 : 1;
            }
            else
            {
                position = 0;
            }

            mecoFeaturePreset.FastCompressorGain.TrySetPosition(position);
        }

    }
}
