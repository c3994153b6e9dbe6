/*
 * Subscribes the receiver identification to receiver status-changed events with forced polling,
 * and detaches its event handlers on dispose. The subscription runs at most once per instance,
 * guarded by _subscribedToEventsAndPollingEnabled. Dispose marks the instance disposed under
 * _instanceFieldMonitor.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.Implementation
{
    public partial class LamarrDigitalReceiverIdentification
    {
        /// <summary>
        /// Subscribes once to the receiver status-changed event and turns on receiver polling. The caller holds
        /// _instanceFieldMonitor.
        /// </summary>
        private async Task SubscribeToReceiverStatusEventsIfRequired()
        {
            if (_subscribedToEventsAndPollingEnabled)
            {
                return;
            }

            await _subscribeToEventsCommand
                    .SubscribeToReceiverGroupEventsAsync(true, RICGroupEventCode.StatusChanged)
                    .ConfigureAwait(false);
            await _receiverSetControlFlagsCommand
                    .SetControlFlagsAsync(true, RicSetControlFlagsV1aControlFlags.ForcePolling)
                    .ConfigureAwait(false);
            // The flag is set only after both awaits complete. If either call throws, it stays
            // false and the next call tries both steps again.
            _subscribedToEventsAndPollingEnabled = true;
        }

        /// <summary>
        /// Detaches the event handlers and wakes any waiter, which then throws <see cref="System.ObjectDisposedException"/>.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            // The handlers are detached before _disposed is set. The connect and disconnect
            // handlers are detached only when the connection is an IBleDeviceConnection.
            _eventNotifier.PiccoloEventReceived -= ReceiverStatusChanged;
            if (_deviceConnection is IBleDeviceConnection bleConnection)
            {
                bleConnection.Disconnected -= BleDeviceDisconnected;
                bleConnection.Connected -= BleDeviceConnected;
            }

            // The flag is set inside the monitor before PulseAll, so every waiter woken by the
            // pulse finds it set.
            using (_instanceFieldMonitor.Enter())
            {
                _disposed = true;
                _instanceFieldMonitor.PulseAll();
            }
        }
    }
}
