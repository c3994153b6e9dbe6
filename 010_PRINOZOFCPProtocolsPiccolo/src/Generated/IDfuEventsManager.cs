/*
 * Groups the three firmware-update event managers. Each bool of SubscribeManyAsync and
 * UnsubscribeManyAsync names one of them and defaults to false. The All methods cover every
 * manager.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuEventsManager
    {
        Task SubscribeManyAsync( bool statusChanged = false, bool controlsChanged = false, bool requestCompleted = false );
        Task SubscribeAllAsync();
        Task UnsubscribeManyAsync( bool statusChanged = false, bool controlsChanged = false, bool requestCompleted = false );
        Task UnsubscribeAllAsync();

        IDfuStatusChangedEventManager StatusChanged { get; }
        IDfuControlsChangedEventManager ControlsChanged { get; }
        IDfuRequestCompletedEventManager RequestCompleted { get; }
    }
}
