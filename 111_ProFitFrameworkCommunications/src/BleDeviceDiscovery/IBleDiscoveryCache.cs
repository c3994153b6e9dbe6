/*
 * Lets callers drop one device or the whole BLE discovery cache, and raises updated advertisement
 * data to subscribers.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery;

public interface IBleDiscoveryCache
{
    void MarkDeviceForCacheRemoval(DeviceAddress deviceAddress);

    void InvalidateDiscoveryCache();

    event EventHandler<IAdvertisementData> DiscoveryInformationUpdated;
}
