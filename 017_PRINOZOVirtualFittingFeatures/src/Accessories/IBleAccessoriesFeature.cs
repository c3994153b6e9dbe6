using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    /// <summary>
    /// What the accessories features of the classic and the LE audio Bluetooth radios have in common; the indicators
    /// ask for either through it.
    /// </summary>
    public interface IBleAccessoriesFeature : IFeature
    {
    }
}
