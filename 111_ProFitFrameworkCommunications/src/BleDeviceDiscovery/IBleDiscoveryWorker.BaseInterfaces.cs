using PRINOZO.FCP.Programmers.Connection.Discovery;
using ProFit.Framework.Communications.Interfaces;
namespace ProFit.Framework.Communications.BleDeviceDiscovery;

/// <summary>
/// Yields aids as they are found, for up to the given duration or until cancelled.
/// </summary>
public partial interface IBleDiscoveryWorker : IHasBleDiscoverySessionId, IBleDiscoveryCache
{
}
