using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery;

/// <summary>
/// This searches for a left / right pair of aids and returns the results.
/// </summary>
public interface IDiscoverPairOfAidsBySerialNumber : IBleDiscoverySession
{
    /// <summary>
    /// Carries the pair of results found for the two serial numbers.
    /// </summary>
    event EventHandler<IReadOnlyPair<IWirelessAidDiscoveryData>> TargetedDiscoveryComplete;

    /// <summary>
    /// Note the argument order: the right serial number comes before the left.
    /// </summary>
    Task DiscoverAidsBySerialNumbers(string rightSerialNumber, string leftSerialNumber, TimeSpan discoveryDuration, CancellationToken cancellationToken = default);
}
