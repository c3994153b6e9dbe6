/*
 * Combines the BLE accessories feature with per-preset accessory settings and volume control, and
 * exposes separate sub-features for non-pairable and pairable BLE accessories.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public interface IAccessoriesFeature : IBleAccessoriesFeature, IHasFeaturePresets<IAccessoriesFeaturePreset>, ICanControlVolume
    {
        IBleNonPairableAccessoriesSubFeature BleNonPairableAccessories { get; }
        IBleAccessoriesSubFeature BleAccessories { get; }
    }
}
