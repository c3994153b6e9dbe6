/*
 * Gives one preset an environment adjustment that has exactly two positions, Disabled and
 * Streaming. The constructor checks the position map, creates the adjustment through the factory
 * and switches off the Disabled position in it. Once the component framework has filled the
 * dependency fields, OnDependenciesResolved hooks the adjustment to preset linking, but only when
 * that feature exists and covers this preset index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation
{
    public class AutoStreamingEnvironmentsFeaturePreset : 
        IEnvironmentsFeaturePreset,
        IDependencyResolutionListener
    {
        /// <summary>
        /// Optional: when absent it stays null, and OnDependenciesResolved then registers no
        /// preset-linking dependency.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPresetLinkingFeature _presetLinkingFeature = null;

        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration = null;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature = null;

        [NeedsDependency(Required = false)]
        private readonly IPatientInformationFeature _patientInformationFeature = null;

        /// <summary>
        /// Stored only so it can be passed to the preset-linking rule in OnDependenciesResolved.
        /// </summary>
        private readonly CrosDeviceType _crosDeviceType = default;

        /// <summary>
        /// Gets or sets a value indicating whether to skip preset sync for this feature.
        /// </summary>
        public bool ForceSkipSynchronization { get; set; }

        /// <inheritdoc />
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new IIndexedAdjustment[] { };

        /// <inheritdoc />
        public AutoStreamingEnvironmentsFeaturePreset(int presetIndex,
            IPositionMap<EnvironmentName> environmentPositionMap,
            IAdjustmentFactory adjustmentFactory,
            CrosDeviceType crosDeviceType,
            Logger logger)
        {
            // A negative index throws before any other argument is checked, so nothing is created
            // for an invalid preset.
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            environmentPositionMap.ThrowIfNull(nameof(environmentPositionMap));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));

            PresetIndex = presetIndex;
            _crosDeviceType = crosDeviceType;
            var environmentsFeaturePresetLogger = logger.BindCategory(nameof(AutoStreamingEnvironmentsFeaturePreset));
            // The map is checked before the adjustment is created, so an unsuitable map never
            // produces an adjustment.
            if (!ValidateEnvironmentPositionMap(environmentPositionMap))
            {
                throw new ArgumentException("Position map is not valid for this kind of feature preset",
                    nameof(environmentPositionMap));
            }

            // The adjustment is named from the interface name, the property name and the preset
            // index, and it logs under this class's category.
            Environment = adjustmentFactory.CreateAdjustment(environmentPositionMap,
                nameof(IEnvironmentsFeaturePreset), nameof(Environment), presetIndex, environmentsFeaturePresetLogger);
            // Right after creation, the Disabled entry of the position map is marked as not
            // enabled.
            Environment.PositionMap[EnvironmentName.Disabled].Enabled = false;
        }

        /// <summary>
        /// Requires exactly two positions, Disabled and Streaming. For example, {Disabled,
        /// Streaming} passes, {Disabled, Streaming, another} fails on the count, and a map holding
        /// Streaming twice fails the Disabled check.
        /// </summary>
        private static bool ValidateEnvironmentPositionMap(IPositionMap<EnvironmentName> environmentPositionMap)
        {
            if (environmentPositionMap.OrderedPositions.Count != 2)
            {
                return false;
            }

            if (!environmentPositionMap.OrderedPositions.Contains(EnvironmentName.Disabled))
            {
                return false;
            }

            if (!environmentPositionMap.OrderedPositions.Contains(EnvironmentName.Streaming))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public int PresetIndex { get; }

        /// <inheritdoc />
        public IAdjustment<EnvironmentName> Environment { get; }

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // With no preset-linking feature, featurePresets is null and the method does nothing.
            var featurePresets = _presetLinkingFeature?.FeaturePresets;
            if (featurePresets != null && featurePresets.PresetIndexes.Contains(PresetIndex))
            {
                // One rule instance serves both dependencies below: the global one-way linking
                // switch and this preset's own linked flag.
                var rule = new EnvironmentDependsOnPresetLinkingRule(PresetIndex, _presetLinkingFeature,
                    _environmentsFeature, _presetConfiguration, _patientInformationFeature, _crosDeviceType);
                Environment.DependsOn(_presetLinkingFeature.IsOneWayPresetLinkingActive, rule);
                Environment.DependsOn(featurePresets[PresetIndex].IsPresetLinked, rule);
            }
        }
    }
}
