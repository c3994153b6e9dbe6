using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.GeneratedProtocolExtendedImplementations.Dfu.Commands;
using Nito.AsyncEx;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// Encapsulates the DFU command processor (agent) state transition protocol in a state
    /// class which can request operations, wait for specific state transitions, and register as
    /// an event notification handler to read STATUS_CHANGED events and update current agent state.
    /// </summary>
    /// <remarks>
    /// An agent waits for target state transitions to complete, up to a maximum wait duration per transition.
    /// A failed caller request may leave the wait in limbo.
    /// Only one thread may use an agent object at a time.
    /// Multiple threads cannot share an agent object.
    /// </remarks>
    public partial class DeviceFirmwareUpdateRequestOperationAgent : IDeviceFirmwareUpdateRequestOperationAgent, IDisposable
    {
        private readonly IDfuRequestV1Command _requestOperationCommand;
        private readonly IEnsSubscribeV1Command _subscribeToEventNotificationsCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _eventNotifier;
        private readonly IDfuPackageAgentStatusReaderEventDecoder _getPackageAndStatus;
        private readonly IDeviceConnection _deviceConnection;
        private readonly ICategorizedLogger _logger;
        private readonly TimeSpan _maximumAgentStateChangeWaitDuration;

        /// <summary>
        /// Monitor allows Pulse/Wait for signaling the next Dfu Agent state transition and also
        /// allows EnterAsync/Dispose for locking to provide thread safety (only one thread may use an agent object at a time).
        /// Multiple threads cannot share an agent object.
        /// </summary>
        private readonly AsyncMonitor _operationLockAndConditionVariable = new AsyncMonitor();

        private IDfuGetStatusV1aResponse _lastStatus;
        private bool _waitForSignalBetweenAgentStateTransitions;
        private bool _subscribedToEvents;
        private bool _deviceDisconnected;
        private bool _disposed;
        private readonly bool _unsubscribeFromDfuStatusEventsBeforeUpdate;

        public event EventHandler<IDfuGetStatusV1aResponse> AgentStatusChanged;
        
        /// <summary>
        /// Connects an attached object to serve as the request operation and event notification handlers.
        /// </summary>
        public DeviceFirmwareUpdateRequestOperationAgent(IDfuRequestV1Command requestOperationCommand,
                                                         IEnsSubscribeV1Command subscribeToEventNotificationsCommand,
                                                         IPiccoloEventNotificationServiceNotifier eventNotifier,
                                                         IDfuPackageAgentStatusReaderEventDecoder getPackageAndStatus,
                                                         IDeviceConnection deviceConnection,
                                                         ICategorizedLogger logger,
                                                         TimeSpan? maximumAgentStateChangeWaitDuration = null,
                                                         bool unsubscribeFromDfuStatusEventsBeforeUpdate = false)
        {
            _requestOperationCommand = requestOperationCommand.ThrowIfNull(nameof(requestOperationCommand));
            _subscribeToEventNotificationsCommand = subscribeToEventNotificationsCommand.ThrowIfNull(nameof(subscribeToEventNotificationsCommand));
            _eventNotifier = eventNotifier.ThrowIfNull(nameof(eventNotifier));
            _getPackageAndStatus = getPackageAndStatus.ThrowIfNull(nameof(getPackageAndStatus));
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(_deviceConnection));
            _logger = logger.ThrowIfNull(nameof(logger));
            _maximumAgentStateChangeWaitDuration = maximumAgentStateChangeWaitDuration ?? TimeSpan.FromSeconds(60.0);
            if (_deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                bleDeviceConnection.Disconnected += BleDeviceDisconnected;
            }
            _unsubscribeFromDfuStatusEventsBeforeUpdate = unsubscribeFromDfuStatusEventsBeforeUpdate;
            _eventNotifier.PiccoloEventReceived += DeviceFirmwareUpdateStatusChangedHandler;
        }

        /// <summary>
        /// Subscribes to or unsubscribes from DFU Agent status change ENS events.
        /// </summary>
        /// <param name="subscribeToEvents">If true, enable event notifications,
        /// otherwise disable event notifications.</param>
        /// <returns>The task.</returns>
        /// <remarks>No threadpools are used here, each state transition waits until it completes,
        /// no more requests are accepted until the current one completes. </remarks>
        public async Task ReadAgentStatusAndModifyEventSubscriptionsAsync(bool subscribeToEvents)
        {
            using (await _operationLockAndConditionVariable.EnterAsync().ConfigureAwait(false))
            {
                _logger.Info($"{nameof(ReadAgentStatusAndModifyEventSubscriptionsAsync)} called with {nameof(subscribeToEvents)}: {subscribeToEvents}");
                await SubscribeToDfuEventsAndReadTheAgentStatusIfRequiredAsync(subscribeToEvents).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the next requested DFU update protocol command to the DFU Firmware Update
        /// Agent, and waits for the associated Event Notification before unlocking threads.
        /// </summary>
        /// <param name="operation">The requested update operation to send to the DFU Agent.</param>
        /// <param name="targetFinalState">Expected final state, after a successful update request, including
        ///     request operations and parcel data write operations.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The task, which waits for a started transfer to finish.</returns>
        /// <remarks>No threadpools are used here, each state transition waits until it completes,
        /// no more requests are accepted until the current one completes. </remarks>
        public async Task RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1 operation,
                                                                               DfuStatesV1 targetFinalState,
                                                                               CancellationToken cancellationToken = default)
        {
            using (await _operationLockAndConditionVariable.EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                // Read before the fresh status fetch below, so the exception reports the state
                // cached before this request, which may differ from the state the agent reports
                // just before the request is sent.
                var currentState = _lastStatus.State;
                await SubscribeToDfuEventsAndReadTheAgentStatusIfRequiredAsync(true).ConfigureAwait(false);

                // call the Firmware Update Agent and start the operation
                _logger.Debug($"Requesting DFU operation {operation}; current state: {_lastStatus.State}");
                // The agent's immediate reply only says whether it accepted the request; the work
                // itself finishes later and is tracked through status events.
                var errorCode = await _requestOperationCommand.RequestAsync(operation).ConfigureAwait(false);
                if (errorCode != DfuErrors.NoError)
                {
                    _logger.Error($"The DFU agent refused to commence operation {operation}, current state was {_lastStatus.State}, and agent returned immediate error code {errorCode}.");
                    // The final argument is true because the agent refused to start, so no state
                    // transition was awaited.
                    throw new DfuAgentRequestedOperationFailedException(operation, currentState, _lastStatus.State, errorCode, true);
                }

                // spin and wait until agent state changes to final expected completed state
                await SpinAndWaitForExpectedStateTransitionsAsync(operation, targetFinalState, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Most DFU Agent operation requests are followed by DFU Agent GetStatus calls. The agent can take
        /// as long as required to complete a DFU updated operation. This routine spins and waits for DFU
        /// status calls until the state named in <param ref="targetFinalState"/> is reached, or an unexpected
        /// error is emitted.
        /// </summary>
        /// <param name="operation">Initiating DFU update operation.</param>
        /// <param name="targetFinalState">Expected final state.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        private async Task SpinAndWaitForExpectedStateTransitionsAsync(DfuRequestsV1 operation, DfuStatesV1 targetFinalState, CancellationToken cancellationToken)
        {
            // Captured once, before any event arrives, so a failure reports the state the agent
            // was in when this wait began.
            var currentState = _lastStatus.State;
            // The first loop waits until an event shows the request running, finished in the target
            // state, or failed with an error, so a stale idle status from before the request is not
            // taken as completion.
            do
            {
                await WaitForAgentStateEventNotificationWithCancellationAsync(cancellationToken).ConfigureAwait(false);
            }
            while (!_lastStatus.RequestInProgress && _lastStatus.State != targetFinalState && _lastStatus.Error == DfuErrors.NoError);
            while (true)
            {
                // Once the in-progress flag clears, the agent has finished, and only the target
                // state counts as success; any other state throws even when the agent reports no
                // error.
                if (!_lastStatus.RequestInProgress)
                {
                    // update completed, change in progress flag and option can be used
                    if (_lastStatus.State == targetFinalState)
                    {
                        break;
                    }
                    _logger.Error($"The DFU agent completed the update operation request {operation}, but is not in the final expected state {targetFinalState}. It is in state {_lastStatus.State} with error {_lastStatus.Error}.");
                    throw new DfuAgentRequestedOperationFailedException(operation, currentState, _lastStatus.State, _lastStatus.Error, false);
                }
                // Passing false keeps the cached subscription state, so the loop does not
                // resubscribe on every pass; the call still fetches a fresh status each time.
                await WaitForDfuAgentToFinishAnyPendingWorkAsync(cancellationToken, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The FCP Protocol requires the use of GetStatus() calls to find out if the DFU agent
        /// has finished (it does not end with a CommandComplete() like protocol elements).
        /// Some of the operations here can take several minutes depending on ear-level hardware.
        /// </summary>
        /// <returns>Returns IDfuGetStatusV1aResponse on success, throws on error.</returns>
        public async Task<IDfuGetStatusV1aResponse> WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync(CancellationToken cancellationToken = default)
        {
            using (await _operationLockAndConditionVariable.EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                return await WaitForDfuAgentToFinishAnyPendingWorkAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    
        private async Task<IDfuGetStatusV1aResponse> WaitForDfuAgentToFinishAnyPendingWorkAsync(CancellationToken cancellationToken = default, bool ignoreCachedSubscriptionState = true)
        {
            await SubscribeToDfuEventsAndReadTheAgentStatusIfRequiredAsync(true, ignoreCachedSubscriptionState).ConfigureAwait(false);
            // When the status just read shows no pending request and no parcel write, no event
            // will follow, so waiting would only run into the timeout.
            if (!_lastStatus.IsAgentBusy())
            {
                _logger.Debug($"A DFU operation requests or parcel write is not progress, a wait is not required for those two flags to be cleared.");
                return _lastStatus;
            }
            _logger.Info($"Waiting for DFU operation to complete; current state: {_lastStatus.State}");
            // Each event replaces the last status, so the loop ends on the first event that shows
            // the agent idle. Every single wait is limited to the maximum duration, not the loop
            // as a whole.
            while(_lastStatus.IsAgentBusy())
            {
                await WaitForAgentStateEventNotificationWithCancellationAsync(cancellationToken).ConfigureAwait(false);
            }
            // the lock will release after we return the last status
            return _lastStatus;
        }

        /// <summary>
        /// Waits for a signaling Event Notification or the maximum possible wait to elapse.
        /// Throws a timeout if the maximum wait duration elapses.
        /// Throws a cancellation if this method is cancelled by the caller in time.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns the task</returns>
        private async Task WaitForAgentStateEventNotificationWithCancellationAsync(CancellationToken cancellationToken)
        {
            // Linking to the caller's token lets this method cancel the monitor wait and the delay
            // without cancelling the caller's token, so the catch block can tell a caller
            // cancellation from a timeout.
            using var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                // Set while the monitor is held, so the event handler knows a waiter exists and
                // should pulse it and then block until the waiter has read the status.
                _waitForSignalBetweenAgentStateTransitions = true;
                var monitorWaitTask = _operationLockAndConditionVariable.WaitAsync(linkedCancellationTokenSource.Token);
                var maximumWaitTimeLimit = Task.Delay(_maximumAgentStateChangeWaitDuration, linkedCancellationTokenSource.Token);
                await Task.WhenAny(monitorWaitTask, maximumWaitTimeLimit).ConfigureAwait(false);
                // Ends whichever task is still pending. If the timer won, the monitor wait is
                // cancelled and the await below throws OperationCanceledException, which the catch
                // block turns into a timeout.
                linkedCancellationTokenSource.Cancel();
                // Awaiting the wait task re-enters the monitor before the flags and the status
                // below are read.
                await monitorWaitTask.ConfigureAwait(false);
                if (_disposed)
                {
                    _logger.Error($"A wait for a DFU Agent State Event Notification was interrupted by this instance being disposed.");
                    throw new ObjectDisposedException(nameof(DeviceFirmwareUpdateRequestOperationAgent));
                }
                // A disconnection pulses the monitor without a new status, so this check must come
                // before the status is treated as a real update.
                if (_deviceDisconnected)
                {
                    _logger.Error($"A wait for a DFU Agent State Event Notification was interrupted by a device disconnection.");
                    throw new DeviceDisconnectedException("The device became disconnected while waiting for a DFU Agent State Event Notification.");
                }
                _logger.Info($"DFU agent status update, {_lastStatus}");
            }
            catch (OperationCanceledException)
            {
                // Only the caller's own cancellation passes through unchanged; a cancellation
                // caused by the internal timer becomes a TimeoutException.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw;
                }
                _logger.Error($"Timed out waiting for a DFU Agent State Event Notification after {_maximumAgentStateChangeWaitDuration.TotalMilliseconds} milliseconds.");
                throw new TimeoutException($"Timed out waiting for a DFU Agent State Event Notification after {_maximumAgentStateChangeWaitDuration.TotalMilliseconds} milliseconds.");
            }
            finally
            {
                // Clearing the flag and pulsing releases the event handler, which is blocked in
                // Wait after its own pulse; without this the handler would stay blocked while
                // holding the notifier's thread.
                _waitForSignalBetweenAgentStateTransitions = false;
                _operationLockAndConditionVariable.PulseAll();
            }
        }

        /// <summary>
        /// Subscribes to DFU Agent status change ENS events, if not already subscribed,
        /// and reads the current agent status in case a status change event is missed.
        /// Event Notifications are unsubscribed from before the agent starts the update if required by the
        /// Updater.
        /// </summary>
        /// <param name="enableAgentStatusEventSubscription">Flag indicates if subscription is to be enabled or disabled.</param>
        /// <param name="ignoreCachedSubscriptionState">Optional flag to skip checking if we are already subscribed to events.</param>
        private async Task SubscribeToDfuEventsAndReadTheAgentStatusIfRequiredAsync(bool enableAgentStatusEventSubscription = true,
                                                                                    bool ignoreCachedSubscriptionState = true)
        {
            // With ignoreCachedSubscriptionState true, the subscribe or unsubscribe command is
            // sent again even if the cached flag already matches, since the flag can be stale
            // after a disconnection.
            if (ignoreCachedSubscriptionState || _subscribedToEvents != enableAgentStatusEventSubscription)
            {
                // Subscription commands are sent only when the updater asked to unsubscribe before
                // updating; otherwise the subscription state is left as it is and only the status
                // is read.
                if (_unsubscribeFromDfuStatusEventsBeforeUpdate && enableAgentStatusEventSubscription)
                {
                    _logger.Info("Subscribing to DFU status changed ENS events.");
                    await _subscribeToEventNotificationsCommand.SubscribeToDfuGroupEventsAsync(true,
                                                                                      DFUGroupEventCode.StatusChanged)
                                                .ConfigureAwait(false);
                    _subscribedToEvents = enableAgentStatusEventSubscription;
                }
                else if (_unsubscribeFromDfuStatusEventsBeforeUpdate && !enableAgentStatusEventSubscription)
                {
                    _logger.Info("Unsubscribing to DFU status changed ENS events.");
                    await _subscribeToEventNotificationsCommand.SubscribeToDfuGroupEventsAsync(false,
                                                                                        DFUGroupEventCode.StatusChanged)
                                                .ConfigureAwait(false);
                    _subscribedToEvents = enableAgentStatusEventSubscription;
                }
            }

            // read the status, since the updater may not be initialized
            var getStatus = await _getPackageAndStatus.GetDeviceFirmwareUpgradeStatusAsync().ConfigureAwait(false);
            // Read on every call, even with no subscription change, so a status change missed
            // between events is not lost.
            _lastStatus = getStatus;
        }

        /// <summary>
        /// Updates status from a new event notification and releases a pending state change wait.
        /// </summary>
        private void DeviceFirmwareUpdateStatusChangedHandler(object sender, IPiccoloEventNotification eventNotification)
        {
            // Only DFU status-changed events (group DeviceFirmwareUpdateV1, event id 1) are
            // handled; all other notifications on the shared notifier are ignored.
            if (eventNotification.GroupId != PiccoloEventGroupId.DFU ||
                eventNotification.EventId != 1)
            {
                return;
            }

            var remainingBytes = default(ArraySegment<byte>);
            // The argument bytes are copied into a new array before decoding; the decoder may set
            // the remaining bytes, which are not used.
            var status = _getPackageAndStatus.DecodeResponse(
                new ArraySegment<byte>(eventNotification.ArgumentBytes.ToArray(eventNotification.ArgumentBytes.Count)), out remainingBytes);
            _logger.Debug(() => $"Received DFU ENS status event: {status}");
            if (status.Error != DfuErrors.NoError)
            {
                _logger.Warn($"The last DFU ENS event had a non-zero error code of {status.Error} in state {status.State}.");
            }
            // Runs synchronously on the notifier's thread and takes the same monitor the
            // operations hold, so this update waits until an operation releases it or is waiting
            // for a signal.
            using (_operationLockAndConditionVariable.Enter())
            {
                _lastStatus = status;
                // With no waiter, the status is only stored; the next fetch or wait picks it up.
                if (_waitForSignalBetweenAgentStateTransitions)
                {
                    _operationLockAndConditionVariable.PulseAll();
                    // Blocks this handler until the waiter has consumed the status and pulsed
                    // back, so a second event cannot overwrite the status before the waiter reads
                    // it.
                    _operationLockAndConditionVariable.Wait();
                }
                // Raised while the monitor is held, so a subscriber that calls back into this
                // agent's async methods would wait for this handler to release the monitor.
                AgentStatusChanged?.Invoke(this, status);
            }
        }

        /// <summary>
        /// Handles BLE device disconnect notification.
        /// </summary>
        private void BleDeviceDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            _logger.Warn($"Received Device Disconnected event, reason: {e.DisconnectReason}");
            // The flags are set under the monitor so that a pending wait sees them when it wakes
            // from the pulse.
            using (_operationLockAndConditionVariable.Enter())
            {
                // Cleared so that the next call subscribes again instead of trusting a
                // subscription the device dropped.
                _subscribedToEvents = false;
                _deviceDisconnected = true;
                _operationLockAndConditionVariable.PulseAll();
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
