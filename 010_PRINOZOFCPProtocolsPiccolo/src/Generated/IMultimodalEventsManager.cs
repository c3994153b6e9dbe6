/*
 * Combines the multimodal status-changed and controls-changed event managers and offers bulk
 * subscribe and unsubscribe. The Many variants default each flag to false, so a call without
 * arguments passes false for both events.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMultimodalEventsManager
    {
        Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task SubscribeAllAsync();

        Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task UnsubscribeAllAsync();

        IMultimodalStatusChangedEventManager StatusChanged { get; }
        IMultimodalControlsChangedEventManager ControlsChanged { get; }

    }
}
