/*
 * Each accessories preset carries its preset index and reports whether it is an auto-streaming
 * preset.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public interface IAccessoriesFeaturePreset : IFeaturePreset, IHasPresetIndex
    {
        bool IsAutoStreamingPreset { get; }
    }
}
