/*
 * Exposes an integer ID for a BLE discovery session.
 */
namespace ProFit.Framework.Communications.BleDeviceDiscovery;

public interface IHasBleDiscoverySessionId
{
    int DiscoverySessionId { get; }
}
