/*
 * Holds the CROS/BiCROS routing-mode adjustment for one preset and links it to that preset's
 * environment once dependencies are injected. The constructor validates its inputs and creates the
 * single indexed adjustment. OnDependenciesResolved must run after the optional environments
 * preset has been supplied, or the link is not made.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.CROS.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Features.CROS.Implementation
{
    public class CrosFeaturePreset : ICrosFeaturePreset, IDependencyResolutionListener
    {
        public int PresetIndex { get; }

        public CrosFeaturePreset(
            int presetIndex,
            IAdjustmentFactory adjustmentFactory,
            IPositionMap<CrosBiCrosMode> positionMapForCrosBiCrosMode,
            Logger logger)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            positionMapForCrosBiCrosMode.ThrowIfNull(nameof(positionMapForCrosBiCrosMode));

            // The index is checked to be non-negative, and the same value is passed to the
            // adjustment so it carries the preset it belongs to.
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));

            _crosBiCrosMode = adjustmentFactory.CreateAdjustment(
                positionMapForCrosBiCrosMode, nameof(ICrosFeaturePreset), nameof(CrosBiCrosMode), presetIndex, logger.BindCategory("CrosFeaturePreset"));
        }

        /// <summary>
        /// The list is built on first access and then cached, and it always holds exactly the one
        /// mode adjustment.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments => _orderedAdjustments ??= new IIndexedAdjustment[]
        {
            _crosBiCrosMode
        };

        public IAdjustment<CrosBiCrosMode> CrosBiCrosMode => _crosBiCrosMode;

        public void OnDependenciesResolved()
        {
            // Without an environments preset no rule is attached, and the mode stays independent
            // of the environment.
            if (_environmentsFeaturePreset != null)
            {
                // Once wired, the rule sets the routing mode from the environment only while a
                // session is read; a live environment change sets it through the environments service.
                _crosBiCrosMode.DependsOn(
                    _environmentsFeaturePreset.Environment,
                    CrosBiCrosModeDependsOnEnvironmentRule.Common.IgnoreWhenNotDeserializing());
            }
        }

        /// <summary>
        /// This is optional, so it stays null when no environments preset is provided.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

        private readonly IIndexedAdjustment<CrosBiCrosMode> _crosBiCrosMode;
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
    }
}
