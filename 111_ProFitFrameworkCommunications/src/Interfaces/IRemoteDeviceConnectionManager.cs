/*
 * Extends the device connection manager for remote connections with a restored event, an awaitable
 * wait for restoration that can be cancelled, and clearing of the cached connection.
 */
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.Interfaces;

public interface IRemoteDeviceConnectionManager : IDeviceConnectionManager, IInstrumentConnectionStatusProvider, IFittingConnectionStatusProvider
{
    event EventHandler<RemoteConnectionRestoredEventArgs> RemoteDeviceConnectionRestored;

    Task WaitForRemoteConnectionRestoredAsync(CancellationToken token);

    void ClearCachedRemoteDeviceConnection();
}
