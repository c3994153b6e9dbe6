namespace ProFit.Framework.Communications.BleDeviceDiscovery;

/// <summary>
/// An open-ended discovery session that lists every advertising aid.
/// </summary>
public interface IAllAdvertisingBleAidsDiscovery : IBleDiscoverySession
{
    /// <summary>
    /// Begins the discovery process. This method will continue to run discovery until token is canceled.
    /// <para/> The state of the discovered devices can be followed by subscribing to <see cref="IBleDiscoverySession.OnDiscoveredDevicesUpdated"/>
    /// </summary>
    Task DiscoverUntilCancelledAsync(CancellationToken token = default);

    /// <summary>
    /// Raised when discovery ends; the bool carries the outcome.
    /// </summary>
    event EventHandler<bool> OnComplete;
}
