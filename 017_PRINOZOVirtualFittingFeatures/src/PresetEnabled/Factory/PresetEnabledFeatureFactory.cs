/*
 * Builds a PresetEnabledFeature when the feature data holds a "Preset Enabled" entry.
 * CreateComponent validates the required IsPresetEnabled position map and the context services,
 * then builds the optional preset-four-in-rotation and custom-preset-in-rotation maps after
 * checking that the preset configuration can support them. It then creates one per-preset object
 * for each product preset. For each preset the shared IsPresetEnabled map data is rewritten first:
 * auto-streaming presets lose all parameters, while preset four (only when its rotation map
 * exists) and mobile presets lose the MemoryEnable parameter, before a map is built for that
 * preset index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Factory
{
    public class PresetEnabledFeatureFactory : FeatureFactory
    {
        private const string IsPresetFourInRotationAdjustmentKey = "IsPresetFourInRotation";
        private const string IsCustomPresetInRotationAdjustmentKey = "IsCustomPresetInRotation";
        private const string MemoryEnableParameterName = "MemoryEnable";
        public const string PresetEnabledFeatureKey = "Preset Enabled";
        public const string IsPresetEnabledAdjustmentKey = "IsPresetEnabled";

        /// <summary>
        /// A null context reports unsupported instead of throwing.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return context?.FeatureDataDictionary.ContainsKey(PresetEnabledFeatureKey) ?? false;
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            // Relies on IsComponentSupportedFor having found this key.
            var presetEnabledData = context.FeatureDataDictionary[PresetEnabledFeatureKey];
            AdjustmentData presetEnabledAdjustmentData = null;
            // A null dictionary leaves the data null, so the single exception below covers a
            // missing dictionary, a missing entry or a missing map.
            presetEnabledData.AdjustmentDataDictionary?.TryGetValue(IsPresetEnabledAdjustmentKey,
                out presetEnabledAdjustmentData);
            if (presetEnabledAdjustmentData?.PositionMapData == null)
            {
                throw new ArgumentException("Position map for the PresetEnabled adjustment not found", nameof(context));
            }

            var presetConfiguration = context.PresetConfiguration;
            presetConfiguration.ThrowIfNull("PresetConfiguration");
            var positionMapFactory = context.PositionMapFactory;
            positionMapFactory.ThrowIfNull("PositionMapFactory");
            var adjustmentFactory = context.AdjustmentFactory;
            adjustmentFactory.ThrowIfNull("AdjustmentFactory");

            IPositionMap<bool> isPresetFourInRotationPositionMap = null;
            IPositionMap<bool> isCustomPresetInRotationPositionMap = null;
            // The dictionary is known to be non-null here, because the check above already threw
            // otherwise.
            presetEnabledData.AdjustmentDataDictionary.TryGetValue(IsPresetFourInRotationAdjustmentKey,
                out var isPresetFourInRotationAdjustmentData);
            presetEnabledData.AdjustmentDataDictionary.TryGetValue(IsCustomPresetInRotationAdjustmentKey,
                out var isCustomPresetInRotationAdjustmentData);
            if (isPresetFourInRotationAdjustmentData != null)
            {
                // Preset four (index 3) must be a fitting preset that is not auto-streaming; for
                // example fitting {0,1,2,3} with auto-streaming {3} leaves {0,1,2}, so this
                // throws.
                if (!presetConfiguration.FittingPresets.Except(presetConfiguration.AutoStreamingPresets)
                    .Contains(PresetEnabledFeature.PresetFourPresetIndex))
                {
                    throw new ArgumentException(
                        $"{IsPresetFourInRotationAdjustmentKey} found but preset configuration does not include preset index {PresetEnabledFeature.PresetFourPresetIndex}");
                }

                // Built without a preset index, since rotation is a feature-level adjustment
                // rather than a per-preset one.
                isPresetFourInRotationPositionMap = positionMapFactory.CreateNonStringBasedPositionMap<bool>(
                    isPresetFourInRotationAdjustmentData.PositionMapData, presetConfiguration);
            }

            if (isCustomPresetInRotationAdjustmentData != null)
            {
                // At least one mobile preset must exist before a custom-preset rotation map can be
                // built.
                if (!presetConfiguration.MobilePresets.Any())
                {
                    throw new ArgumentException(
                        $"{IsCustomPresetInRotationAdjustmentKey} found but preset configuration does not include any Mobile preset");
                }

                isCustomPresetInRotationPositionMap = positionMapFactory.CreateNonStringBasedPositionMap<bool>(
                    isCustomPresetInRotationAdjustmentData.PositionMapData, presetConfiguration);
            }

            // Each product preset index gets its own object and map, derived from the same
            // IsPresetEnabled data; the rotation maps are passed both here and to the feature.
            return new PresetEnabledFeature(presetConfiguration.ProductPresets.Select(presetIndex =>
                    CreatePresetEnabledFeaturePreset(presetIndex, presetEnabledAdjustmentData.PositionMapData, presetConfiguration,
                        positionMapFactory, adjustmentFactory, isPresetFourInRotationPositionMap, context.Logger)),
                isPresetFourInRotationPositionMap, isCustomPresetInRotationPositionMap, context.AdjustmentFactory, context.Logger);
        }

        /// <summary>
        /// Chooses how to reshape the shared map data for one preset, then builds that preset's map
        /// and adjustment holder.
        /// </summary>
        private static IPresetEnabledFeaturePreset CreatePresetEnabledFeaturePreset(int presetIndex,
            PositionMapData presetEnabledPositionMapData, IPresetConfiguration presetConfiguration,
            IPositionMapFactory positionMapFactory, IAdjustmentFactory adjustmentFactory,
            IPositionMap<bool> isPresetFourInRotationPositionMap, Logger logger)
        {
            // Auto streaming is checked first, so an index that is both auto-streaming and mobile
            // gets the parameterless form.
            if (presetConfiguration.AutoStreamingPresets.Contains(presetIndex))
            {
                // Don't use position parameters or errors for auto streaming presets
                presetEnabledPositionMapData = new PositionMapData
                {
                    ParameterDefinitions = new List<PositionMapDataParameter>(),
                    Values = presetEnabledPositionMapData.Values?.Select(value => new PositionMapDataValue
                    {
                        Position = value.Position,
                        LabelStringKey = value.LabelStringKey
                    }).ToList() ?? new List<PositionMapDataValue>()
                };
            }
            else if ((IsPresetFour(presetIndex) && isPresetFourInRotationPositionMap != null) || IsCustomPreset(presetConfiguration, presetIndex))
            {
                // Preset four in rotation and Custom preset in rotation are the third dimension for PresetEnabled,
                // so remove the Memory Enable position parameter
                var memoryEnableIndex = presetEnabledPositionMapData.ParameterDefinitions.FindIndex(
                    parameterData => ParameterIdentifier.Parse(parameterData.ParameterName).Name == MemoryEnableParameterName);
                // A new object is built so the shared data stays intact for other presets; for
                // definitions [A, MemoryEnable, B] the index is 1, giving [A, B], and each value's
                // ParameterValues drops its second entry as well.
                presetEnabledPositionMapData = new PositionMapData
                {
                    ParameterDefinitions = presetEnabledPositionMapData.ParameterDefinitions.Where(
                        (item, index) => index != memoryEnableIndex).ToList(),
                    Values = presetEnabledPositionMapData.Values?.Select(value => new PositionMapDataValue
                    {
                        Position = value.Position,
                        LabelStringKey = value.LabelStringKey,
                        ParameterValues = value.ParameterValues.Where(
                            (item, index) => index != memoryEnableIndex).ToList()
                    }).ToList() ?? new List<PositionMapDataValue>()
                };
            }

            // Unlike the rotation maps, this map is built for one specific preset index.
            var presetEnabledPositionMap = positionMapFactory.CreateNonStringBasedPositionMap<bool>(
                presetEnabledPositionMapData, presetConfiguration, presetIndex);

            return new PresetEnabledFeaturePreset(presetIndex, presetEnabledPositionMap, adjustmentFactory, logger);
        }

        private static bool IsPresetFour(int presetIndex)
        {
            return presetIndex == PresetEnabledFeature.PresetFourPresetIndex;
        }

        private static bool IsCustomPreset(IPresetConfiguration presetConfiguration, int presetIndex)
        {
            return presetConfiguration.MobilePresets.Contains(presetIndex);
        }

        public override Type ComponentType { get; } = typeof(IPresetEnabledFeature);
    }
}
