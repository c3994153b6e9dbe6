/*
 * Wraps the enabled adjustment for one preset, created from that preset's position map together
 * with its index, and rejects negative indexes, a null map and a null factory. Public callers get
 * a read-only view of the adjustment, while the internal interface exposes the same instance as
 * writable.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation
{
    public class PresetEnabledFeaturePreset : IPresetEnabledFeaturePreset, IPresetEnabledFeaturePresetInternal
    {
        private readonly IIndexedAdjustment<bool> _isPresetEnabled;

        /// <summary>
        /// Always empty; the enabled adjustment is not listed here.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new IIndexedAdjustment[0];

        public PresetEnabledFeaturePreset(int presetIndex,
            IPositionMap<bool> presetEnabledPositionMap, IAdjustmentFactory adjustmentFactory, Logger logger)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            presetEnabledPositionMap.ThrowIfNull(nameof(presetEnabledPositionMap));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            var categorizedLogger = logger.BindCategory(nameof(PresetEnabledFeaturePreset));

            PresetIndex = presetIndex;
            _isPresetEnabled = adjustmentFactory.CreateAdjustment(
                presetEnabledPositionMap, nameof(IPresetEnabledFeaturePreset), nameof(IsPresetEnabled),
                presetIndex, categorizedLogger);
        }

        public int PresetIndex { get; }

        /// <summary>
        /// Same instance as IsPresetEnabled below, so writes through the internal interface are
        /// visible to read-only consumers.
        /// </summary>
        IAdjustment<bool> IPresetEnabledFeaturePresetInternal.IsPresetEnabled => _isPresetEnabled;
        public IReadOnlyAdjustment<bool> IsPresetEnabled => _isPresetEnabled;
    }
}
