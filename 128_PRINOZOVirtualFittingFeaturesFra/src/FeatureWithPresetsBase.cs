/*
 * Base for features that own a preset collection: the constructor wraps the given presets in a
 * FeaturePresetCollection exposed through FeaturePresets.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using System.Collections.Generic;


namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// The base class for features implementing the IHasFeaturePresets interface
    /// </summary>
    public abstract class FeatureWithPresetsBase<TFeaturePreset>
        : IHasFeaturePresets<TFeaturePreset> 
        where TFeaturePreset : IFeaturePreset
    {
        protected FeatureWithPresetsBase(IEnumerable<TFeaturePreset> featurePresets)
        {
            // Rejects null here, even though FeaturePresetCollection would accept null and treat
            // it as empty.
            featurePresets.ThrowIfNull(nameof(featurePresets));
            FeaturePresets = new FeaturePresetCollection<TFeaturePreset>(featurePresets);
        }

        [SubMembersNeedDependencies]
        [FulfillsDependencies]
        public IFeaturePresetCollection<TFeaturePreset> FeaturePresets { get; }
    }
}
