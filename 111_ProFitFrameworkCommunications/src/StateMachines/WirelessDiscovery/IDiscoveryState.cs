/*
 * Discovery step contract: entering a state asynchronously returns another IDiscoveryState; states
 * are disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.StateMachines.WirelessDiscovery
{
    public interface IDiscoveryState : IDisposable
    {
        Task<IDiscoveryState> EnterAsync(CancellationToken cancellationToken);
    }
}
