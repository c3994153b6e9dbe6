/*
 * Extends the last-known command state provider with clearing and two async sync points, one at
 * fitting start and one on reconnection.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface ILastKnownProtocolCommandStateManager: ILastKnownProtocolCommandStateProvider
{
    void ClearState();

    Task SyncStateForFittingStartAsync();

    Task SyncStateForReconnectionAsync();
}
