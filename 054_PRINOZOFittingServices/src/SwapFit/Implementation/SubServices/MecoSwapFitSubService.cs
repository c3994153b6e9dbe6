/*
 * Swap-fits the Meco feature. The MPO boost flag is copied once, then each supported destination
 * preset takes its fast compressor gain and expansion from its mapped source preset. Expansion is
 * copied directly when both sides offer the same number of positions. Otherwise it is recomputed
 * through the best-fit routine, using this aid's own environment, patient age group and firmware
 * platform.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class MecoSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        [NeedsDependency]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IMecoFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // Copied once for the whole feature, outside the per-preset loop.
            _mecoFeature.IsMpoBoostEnabled.SwapFromAdjustment(sourceFeature.IsMpoBoostEnabled, false);

            ForEachSupportedPreset(_mecoFeature, (destPreset, sourceIndex) =>
            {
                var sourcePreset = sourceFeature.FeaturePresets[sourceIndex];
                // The null-conditional call skips any destination preset without fast compressor
                // gain.
                destPreset.FastCompressorGain?.SwapFromAdjustment(sourcePreset.FastCompressorGain, false);
                SwapExpansion(sourcePreset.Expansion, destPreset.PresetIndex);
            }, isDuringReceiverChange, presetMap);
        }

        private void SwapExpansion(IAdjustment<int> sourcePresetExpansion, int presetIndex)
        {
            // Reads the destination preset again by index instead of using the loop's preset
            // object. That index must therefore also match the preset order of the environments
            // feature.
            var destPresetExpansion = _mecoFeature.FeaturePresets[presetIndex].Expansion;
            if (destPresetExpansion == null || sourcePresetExpansion == null)
            {
                return;
            }

            // Equal position counts are taken to mean the positions line up. For example, 5
            // positions on each side copies directly, while 5 against 7 goes to best fit.
            if (destPresetExpansion.PositionMap.Count == sourcePresetExpansion.PositionMap.Count)
            {
                destPresetExpansion.SwapFromAdjustment(sourcePresetExpansion, false);
            }
            else
            {
                MecoBestFitSubService.BestFitExpansion(presetIndex, _mecoFeature,
                    _environmentsFeature.FeaturePresets[presetIndex].Environment.Position,
                    _patientInformationFeature.PatientAgeGroup, _firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());
            }
        }
    }
}
