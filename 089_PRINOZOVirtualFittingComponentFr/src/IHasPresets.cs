using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// A component that holds one preset per preset index.
    /// </summary>
    public interface IHasPresets<out TPreset> where TPreset : IHasPresetIndex
    {
        IPresetCollection<TPreset> Presets { get; }
    }
}
