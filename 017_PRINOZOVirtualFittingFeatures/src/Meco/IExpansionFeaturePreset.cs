using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// The expansion setting of one preset.
    /// </summary>
    public interface IExpansionFeaturePreset : IFeaturePreset
    {
        IAdjustment<int> Expansion { get; }
    }
}
