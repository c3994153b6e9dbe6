/*
 * The IMU event group: subscribe or unsubscribe any mix of its three events or all of them at
 * once, and reach each event's own manager.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuEventsManager
    {
        /// <summary>
        /// Every flag defaults to false, so a call with no arguments names no event.
        /// </summary>
        Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool sleepMonitoringStatusChanged = false);

        Task SubscribeAllAsync();

        Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false, bool sleepMonitoringStatusChanged = false);

        Task UnsubscribeAllAsync();
        
        IImuStatusChangedEventManager StatusChanged { get; }

        IImuControlsChangedEventManager ControlsChanged { get; }        
        
        IImuSleepMonitoringStatusChangedEventManager SleepMonitoringStatusChanged { get; }        
    }
}
