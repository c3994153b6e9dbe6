/*
 * Holds one accessory preset: a non-negative index, an auto-streaming flag, and an adjustment list
 * that is always empty.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation
{
    public class AccessoriesFeaturePreset : IAccessoriesFeaturePreset
    {
        IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;

        public AccessoriesFeaturePreset(int presetIndex, bool isAutoStreamingPreset)
        {
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            IsAutoStreamingPreset = isAutoStreamingPreset;
        }

        public int PresetIndex { get; }

        /// <summary>
        /// The first read creates and caches an empty array, so callers get a non-null list and the
        /// same instance each time.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments => _orderedAdjustments ?? (_orderedAdjustments = new IIndexedAdjustment[] { });

        public bool IsAutoStreamingPreset { get; }
    }
}
