using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Definition of the expansion of soft sounds, one setting per preset.
    /// </summary>
    public interface IExpansionFeature : IHasFeaturePresets<IExpansionFeaturePreset>, IFeature
    {
    }
}
