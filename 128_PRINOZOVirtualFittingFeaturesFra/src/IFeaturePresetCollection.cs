/*
 * A read-only collection of feature presets that can also be looked up by preset index and lists
 * the indexes present.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public interface IFeaturePresetCollection<out TFeaturePreset> : IReadOnlyCollection<TFeaturePreset>
        where TFeaturePreset : IFeaturePreset
    {
        IReadOnlyCollection<int> PresetIndexes { get; }

        TFeaturePreset this[int presetIndex] { get; }
    }
}
