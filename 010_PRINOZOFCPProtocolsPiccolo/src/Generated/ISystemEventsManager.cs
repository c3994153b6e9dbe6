/*
 * Groups the four system event managers and lets callers subscribe to them or unsubscribe from
 * them in bulk.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISystemEventsManager
    {
        /// <summary>
        /// Every flag defaults to false, so a call with no arguments names no event. Pass true for
        /// each event to include, for example statusChanged: true to subscribe to status changes
        /// only.
        /// </summary>
        Task SubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool batteryStatusChanged = false,
            bool wiCrosTxBatteryStatusChanged = false);

        Task SubscribeAllAsync();

        /// <summary>
        /// Takes the same four flags as SubscribeManyAsync, and each one also defaults to false
        /// here.
        /// </summary>
        Task UnsubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool batteryStatusChanged = false,
            bool wiCrosTxBatteryStatusChanged = false);

        Task UnsubscribeAllAsync();

        ISystemStatusChangedEventManager StatusChanged { get; }

        ISystemControlsChangedEventManager ControlsChanged { get; }

        ISystemBatteryStatusChangedEventManager BatteryStatusChanged { get; }

        ISystemWiCrosTxBatteryStatusChangedEventManager WiCrosTxBatteryStatusChanged { get; }
    }
}
