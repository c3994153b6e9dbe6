/*
 * Groups the audio status-changed and controls-changed event managers. It declares subscribing and
 * unsubscribing them either selectively, by boolean flags, or all at once.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudioEventsManager
    {
        IAudioStatusChangedEventManager StatusChanged { get; }

        IAudioControlsChangedEventManager ControlsChanged { get; }

        /// <summary>
        /// Both flags default to false, so a call that names neither passes false for both.
        /// </summary>
        Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task SubscribeAllAsync();

        Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false);

        Task UnsubscribeAllAsync();
    }
}
