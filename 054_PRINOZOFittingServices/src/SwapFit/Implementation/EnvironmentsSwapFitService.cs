/*
 * Transfers environment (program) settings from a source virtual hearing aid onto the aid whose
 * environments feature, environments service and preset configuration are injected here.
 * GeneratePresetMapping builds one PresetMapping per destination fitting preset, naming the source
 * preset, its source environment and an action. SwapFitForMusic and SwapFitForNonMusic then walk
 * that list and push each destination preset's environment adjustment through SetEnvironment. The
 * map has to be built first: both swap methods throw on a null or empty map, and the non-music
 * path also needs an entry whose source environment is Normal. Only this aid's presets are
 * written; the source aid is only read.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.Environments;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation
{
    public class EnvironmentsSwapFitService : IEnvironmentSwapFitService
    {
        /// <summary>
        /// This aid's environments feature. Every destination preset lookup goes through it, so it
        /// is the side that gets written.
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IEnvironmentsService _environmentsService;

        /// <summary>
        /// Supplies the destination's fitting preset indices. Its last entry is treated as the
        /// highest destination index.
        /// </summary>
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        /// <summary>
        /// Sets every destination preset whose mapping came from a Music source to Music, including
        /// presets whose adjustment is disabled. If the source aid has no environments feature,
        /// this returns before the map is even checked.
        /// </summary>
        public void SwapFitForMusic(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap)
        {
            if (sourceVirtualHearingAid.GetComponent<IEnvironmentsFeature>() == null)
            {
                return;
            }

            presetMap.ThrowIfNullOrEmpty(nameof(presetMap));

            foreach (var mapping in presetMap)
            {
                if (mapping.SourceEnvironment == EnvironmentName.Music)
                {
                    var environmentPreset = _environmentsFeature.FeaturePresets[mapping.DestinationIndex];
                    SetEnvironment(environmentPreset.Environment, EnvironmentName.Music, environmentPreset.PresetIndex, true);
                }
            }
        }

        /// <summary>
        /// Handles the mappings for presets that are not Music by delegating to
        /// CopyPresetLevelAdjustments. It returns silently when the source has no environments
        /// feature and throws on a null or empty map only after that check.
        /// </summary>
        public void SwapFitForNonMusic(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap)
        {
            var sourceEnvironmentsFeature = sourceVirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            if (sourceEnvironmentsFeature == null)
            {
                return;
            }

            presetMap.ThrowIfNullOrEmpty(nameof(presetMap));
            CopyPresetLevelAdjustments(
                sourceEnvironmentsFeature.FeaturePresets,
                _environmentsFeature.FeaturePresets,
                sourceVirtualHearingAid,
                presetMap);
        }

        /// <summary>
        /// Applies the Normal mapping first, then each other mapping according to its action. A
        /// later mapping that targets the same destination as Normal is skipped, so the Normal
        /// preset is not overwritten. First throws when no mapping has a Normal source environment.
        /// An action outside the three handled cases leaves its preset as it is, and
        /// updateDisabledAdjustment keeps its default of true.
        /// </summary>
        private void CopyPresetLevelAdjustments(IFeaturePresetCollection<IEnvironmentsFeaturePreset> sourcePresets,
            IFeaturePresetCollection<IEnvironmentsFeaturePreset> destinationPresets,
            IVirtualHearingAid sourceVirtualHearingAid,
            IReadOnlyList<PresetMapping> presetMap)
        {
            var normalMapping = presetMap.First(x => x.SourceEnvironment == EnvironmentName.Normal);
            var destinationPreset = destinationPresets[normalMapping.DestinationIndex];
            SetEnvironment(destinationPreset.Environment, EnvironmentName.Normal, destinationPreset.PresetIndex);

            foreach (var mapping in presetMap)
            {
                if (mapping.DestinationIndex == normalMapping.DestinationIndex)
                {
                    continue;
                }

                var environmentPreset = _environmentsFeature.FeaturePresets[mapping.DestinationIndex];
                switch (mapping.Action)
                {
                    case PresetAction.Copy:
                    {
                        SetEnvironment(environmentPreset.Environment, mapping.SourceEnvironment, environmentPreset.PresetIndex);
                        break;
                    }

                    case PresetAction.Normal:
                    {
                        SetEnvironment(environmentPreset.Environment, EnvironmentName.Normal, environmentPreset.PresetIndex);
                        break;
                    }

                    case PresetAction.Disabled:
                    {
                        SetEnvironment(environmentPreset.Environment, EnvironmentName.Disabled, environmentPreset.PresetIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves an environment adjustment to environmentName only when its position map has that
        /// name and that position is enabled; otherwise it returns false and changes nothing. A
        /// disabled adjustment is moved only when updateDisabledAdjustment is true, yet the method
        /// still returns true when it is not moved. If the adjustment already sits at the name,
        /// Normal needs nothing, but any other environment is forced again through the environments
        /// service for destinationPresetIndex.
        /// </summary>
        private bool SetEnvironment(
            VirtualFitting.Features.Framework.Adjustments.IAdjustment<EnvironmentName> environment,
            EnvironmentName environmentName,
            int destinationPresetIndex,
            bool updateDisabledAdjustment = true)
        {
            if (environment.PositionMap.ContainsPosition(environmentName) && environment.PositionMap[environmentName].Enabled)
            {
                if (environment.Position != environmentName)
                {
                    if (environment.Enabled)
                    {
                        environment.Position = environmentName;
                    }
                    else
                    {
                        if (updateDisabledAdjustment)
                        {
                            environment.SetPositionEvenIfDisabled(environmentName);
                        }
                    }
                }
                else if (environmentName != EnvironmentName.Normal)
                {
                    // ensure the environment adjustment is switched as in the source
                    _environmentsService.ForceEnvironmentAndApplyOffsets(destinationPresetIndex, environmentName, false, false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one mapping per destination fitting preset, returned in ascending destination
        /// index because the SortedList is keyed by that index. During a receiver change every
        /// preset maps to its own index. Otherwise the order of steps matters. A telephone-related
        /// last source preset claims the last destination first. Then the source's star-normal
        /// preset is placed, then the remaining presets are filled. Finally the Normal mapping is
        /// moved to the lowest index that holds a Normal entry.
        /// </summary>
        public IReadOnlyList<PresetMapping> GeneratePresetMapping(IVirtualHearingAid sourceVha, bool isDuringReceiverChange = false)
        {
            var sourceEnvironmentsFeature = sourceVha.GetComponent<IEnvironmentsFeature>();
            var sourcePresets = sourceVha.PresetConfiguration.FittingPresets;

            var presetMap = new SortedList<int, PresetMapping>();

            // In this case we ignore mappings and simply use presets as defined in VHA
            if (isDuringReceiverChange)
            {
                foreach (var presetIndex in _presetConfiguration.FittingPresets)
                {
                    var sourceEnvironment = sourceEnvironmentsFeature.FeaturePresets[presetIndex].Environment.Position;
                    // Only Disabled and Copy arise here, so each preset's source position is
                    // copied as it is.
                    var action = sourceEnvironment == EnvironmentName.Disabled ? PresetAction.Disabled : PresetAction.Copy;
                    presetMap[presetIndex] = new PresetMapping(presetIndex, presetIndex, sourceEnvironment, action);
                }

                return presetMap.Values.ToList();
            }

            var lastSourceIndex = sourcePresets.Last();
            var lastSourcePreset = sourceEnvironmentsFeature.FeaturePresets[lastSourceIndex];
            var lastSourceEnvironmentPosition = lastSourcePreset.Environment.Position;

            var lastDestinationIndex = _presetConfiguration.FittingPresets.Last();
            var lastDestinationPreset = _environmentsFeature.FeaturePresets[lastDestinationIndex];

            // handle special case of Tele Loop / Tele Remote mapping to Tele preset
            if (lastSourceEnvironmentPosition.IsTelephoneRelatedEnvironment && lastDestinationPreset.Environment.PositionMap.ContainsPosition(lastSourceEnvironmentPosition))
            {
                // Example: with source presets 0..3, a tele-loop on preset 3 and a destination
                // whose preset 3 offers it, key 3 maps from source 3 with Copy.
                presetMap[lastDestinationIndex] = new PresetMapping(lastSourceIndex, lastDestinationIndex, lastSourceEnvironmentPosition, PresetAction.Copy);
            }

            // Index of the source preset that holds the star-normal environment. The Normal
            // mapping takes its source index from here.
            var presetIndexForNormal = sourceEnvironmentsFeature.GetStarNormalPresetIndex();

            var normalEnvironmentDestinationIndex = presetIndexForNormal;

            // make secure smth is not overwritten
            if (presetMap.Keys.Contains(presetIndexForNormal) || presetIndexForNormal > _presetConfiguration.FittingPresets.Last())
            {
                // Picks the highest free destination fitting preset instead. For example,
                // destinations 0..2 with 2 taken by the tele mapping and star normal at 2 give 1.
                // The source index stays the star-normal one. Max throws if every destination is
                // already taken.
                normalEnvironmentDestinationIndex = _presetConfiguration.FittingPresets.Except(presetMap.Keys).Max();
                presetMap[normalEnvironmentDestinationIndex] = new PresetMapping(presetIndexForNormal, normalEnvironmentDestinationIndex, EnvironmentName.Normal, PresetAction.Copy);
            }
            else
            {
                presetMap[presetIndexForNormal] = new PresetMapping(presetIndexForNormal, presetIndexForNormal, EnvironmentName.Normal, PresetAction.Copy);
            }

            foreach (var targetPresetIndex in _presetConfiguration.FittingPresets)
            {
                if (presetMap.ContainsKey(targetPresetIndex))
                {
                    continue;
                }

                // A destination index that another mapping already uses as its source is disabled,
                // keeping its source position, so the same settings are not copied twice.
                if (presetMap.Values.Any(x => x.SourceIndex == targetPresetIndex))
                {
                    var originalSource = sourceEnvironmentsFeature.FeaturePresets[targetPresetIndex].Environment;
                    var position = originalSource.Position;
                    presetMap[targetPresetIndex] = new PresetMapping(targetPresetIndex, targetPresetIndex, position, PresetAction.Disabled);
                }
                else if (sourcePresets.Contains(targetPresetIndex))
                {
                    // Presets that exist in both aids are classified by GenerateMappingForPreset.
                    presetMap[targetPresetIndex] = GenerateMappingForPreset(sourceEnvironmentsFeature, targetPresetIndex);
                }
                else
                {
                    // A destination preset with no counterpart in the source gets source index -1,
                    // meaning there is nothing to copy from.
                    presetMap[targetPresetIndex] = new PresetMapping(-1, targetPresetIndex, EnvironmentName.Disabled, PresetAction.Disabled);
                }
            }

            // Gathers every destination that would end up Normal, either by source environment or
            // by action. The SortedList keeps them ordered by index, so First is the lowest.
            var normalDestinations = presetMap.Where(x => x.Value.SourceEnvironment == EnvironmentName.Normal || x.Value.Action == PresetAction.Normal).ToList();
            if (normalDestinations.Count() > 1)
            {
                // Example: star normal at 2 and a streaming source on preset 0, which
                // GenerateMappingForPreset marks Normal, give Normal entries at 0 and 2. The
                // star-normal Copy then moves to 0, and preset 2 is regenerated from its own
                // source.
                if (normalDestinations.First().Key != normalEnvironmentDestinationIndex)
                {
                    var previousNormalMapping = presetMap[normalEnvironmentDestinationIndex];

                    normalEnvironmentDestinationIndex = normalDestinations.First().Key;
                    presetMap[normalEnvironmentDestinationIndex] = new PresetMapping(presetIndexForNormal, normalEnvironmentDestinationIndex, EnvironmentName.Normal, PresetAction.Copy);
                    presetMap[previousNormalMapping.DestinationIndex] = GenerateMappingForPreset(sourceEnvironmentsFeature, previousNormalMapping.DestinationIndex);
                }
            }

            return presetMap.Values.ToList();
        }

        /// <summary>
        /// Chooses the action for a preset that is copied index to index. Preset 0 never ends up
        /// Disabled: a streaming, disabled or unsupported source environment there becomes Normal.
        /// On other presets, a disabled source stays Disabled and a position the destination offers
        /// is copied. An unsupported position becomes Normal unless it is telephone-related, in
        /// which case it is Disabled.
        /// </summary>
        private PresetMapping GenerateMappingForPreset(IEnvironmentsFeature sourceEnvironmentsFeature, int presetIndex)
        {
            var environmentInSource = sourceEnvironmentsFeature.FeaturePresets[presetIndex].Environment.Position;

            if (presetIndex == 0 && (environmentInSource.IsStreamingRelated || environmentInSource == EnvironmentName.Disabled))
            {
                return new PresetMapping(presetIndex, presetIndex, environmentInSource, PresetAction.Normal);
            }

            if (environmentInSource == EnvironmentName.Disabled)
            {
                return new PresetMapping(presetIndex, presetIndex, environmentInSource, PresetAction.Disabled);
            }

            var destinationPreset = _environmentsFeature.FeaturePresets[presetIndex];

            if (destinationPreset.Environment.PositionMap.ContainsPosition(environmentInSource))
            {
                return new PresetMapping(presetIndex, presetIndex, environmentInSource, PresetAction.Copy);
            }

            var action = presetIndex == 0 || !environmentInSource.IsTelephoneRelatedEnvironment ? PresetAction.Normal : PresetAction.Disabled;
            return new PresetMapping(presetIndex, presetIndex, environmentInSource, action);
        }
    }
}
