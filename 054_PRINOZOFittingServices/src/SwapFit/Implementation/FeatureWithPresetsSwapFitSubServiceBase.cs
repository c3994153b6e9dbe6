using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation
{
    /// <summary>
    /// Base class for fitting subservices that require Environments feature (for determining if a preset is "used")
    /// </summary>
    public abstract class FeatureWithPresetsSwapFitSubServiceBase : SwapFitSubServiceBase, ISwapFitFeatureWithPresetsSubService
    {
        /// <summary>
        /// Base for subservices that use the environments feature to decide whether a destination
        /// preset takes part in the swap.
        /// </summary>
        [NeedsDependency]
        protected IPresetConfiguration PresetConfiguration;

        public abstract void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange);

        [NeedsDependency]
        protected IEnvironmentsFeature EnvironmentsFeature { get; }

        /// <summary>
        /// Calls <paramref name="copyPreset"/> with each destination preset of <paramref name="feature"/> and the index
        /// of the source preset to copy from. During a receiver change the source is this aid's own clone, so every
        /// preset copies from its own index; otherwise only the presets that the preset map supports are visited.
        /// </summary>
        protected void ForEachSupportedPreset<TFeaturePreset>(IHasFeaturePresets<TFeaturePreset> feature, Action<TFeaturePreset, int> copyPreset, bool isDuringReceiverChange, IReadOnlyList<PresetMapping> presetMap)
            where TFeaturePreset : IFeaturePreset
        {
            foreach (var destinationPreset in feature.FeaturePresets)
            {
                if (isDuringReceiverChange)
                {
                    copyPreset(destinationPreset, destinationPreset.PresetIndex);
                }
                else if (IsFeaturePresetSupported(destinationPreset.PresetIndex, presetMap))
                {
                    copyPreset(destinationPreset, GetPresetMapping(presetMap, destinationPreset.PresetIndex).SourceIndex);
                }
            }
        }

        private bool IsFeaturePresetSupported(int presetIndex, IReadOnlyList<PresetMapping> presetMap)
        {
            // Music presets and a null map are never supported.
            if (EnvironmentsFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Music || presetMap == null)
            {
                return false;
            }

            var sourcePreset = GetPresetMapping(presetMap, presetIndex);

            // Needs a mapping for the destination that has a real source (index not -1) and is not
            // disabled.
            return sourcePreset != null && sourcePreset.SourceIndex > -1 && sourcePreset.Action != PresetAction.Disabled;
        }

        private static PresetMapping GetPresetMapping(IReadOnlyList<PresetMapping> presetMap, int destinationIndex)
        {
            // Only the first mapping for a destination counts; later duplicates are ignored.
            return presetMap.FirstOrDefault(pm => pm.DestinationIndex == destinationIndex);
        }
    }
}
