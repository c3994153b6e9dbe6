/*
 * Adds a Start call and an event carrying the discovered aids to the discovery cache and session
 * ID.
 */
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery;

public interface IBleDiscoverySession : IBleDiscoveryCache, IHasBleDiscoverySessionId
{
    event EventHandler<IReadOnlyCollection<IWirelessAidDiscoveryData>> OnDiscoveredDevicesUpdated;

    void Start();
}
