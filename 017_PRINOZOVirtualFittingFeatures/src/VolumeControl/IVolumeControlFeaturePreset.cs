using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// The volume control gain of one preset; it follows the gain of the feature.
    /// </summary>
    public interface IVolumeControlFeaturePreset : IFeaturePreset, IDependencyResolutionListener
    {
        IAdjustment<int> Gain { get; }
    }
}
