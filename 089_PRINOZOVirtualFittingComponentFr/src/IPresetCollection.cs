using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Read-only presets, addressed by their preset index.
    /// </summary>
    public interface IPresetCollection<out TPreset> : IReadOnlyCollection<TPreset> where TPreset : IHasPresetIndex
    {
        IReadOnlyCollection<int> PresetIndexes { get; }

        TPreset this[int presetIndex] { get; }
    }
}
