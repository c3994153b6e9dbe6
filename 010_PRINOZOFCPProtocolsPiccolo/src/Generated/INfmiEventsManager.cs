/*
 * Combines the NFMI status-changed and controls-changed event managers with bulk subscribe and
 * unsubscribe methods; the Many variants take one flag per event, each defaulting to false.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiEventsManager
    {
        Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task SubscribeAllAsync();

        Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task UnsubscribeAllAsync();

        INfmiStatusChangedEventManager StatusChanged { get; }
        INfmiControlsChangedEventManager ControlsChanged { get; }

    }
}
