/*
 * Tracks whether a digital receiver is attached to a Piccolo device and reads its identification
 * memory. One AsyncMonitor serializes the public calls and also acts as a condition variable. A
 * read that must wait for a receiver releases the monitor inside WaitAsync. The
 * status-notification handler takes the monitor to store the latest RicGetStatus response, and it
 * wakes waiters when a receiver is detected. A BLE disconnect also wakes them, so they fail
 * instead of waiting on. The cached status is filled either by the first direct status read or by
 * an event, and memory decoding is handed to an IDigitalReceiverMemoryDecoder.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification.Implementation
{
    public partial class LamarrDigitalReceiverIdentification : IDigitalReceiverIdentification, IDisposable
    {
        /// <summary>
        /// Source of device event notifications; the constructor attaches ReceiverStatusChanged to
        /// it, and receiver status changes arrive through it.
        /// </summary>
        private readonly IPiccoloEventNotificationServiceNotifier _eventNotifier;
        private readonly IRicGetStatusV1Command _readReceiverStatusCommand;
        private readonly IEnsSubscribeV1Command _subscribeToEventsCommand;
        private readonly ISysReadMemoryV1Command _systemReadMemoryCommand;
        private readonly ISysWriteMemoryV1Command _systemWriteMemoryCommand;
        private readonly IRicSetControlFlagsV1aCommand _receiverSetControlFlagsCommand;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Guards the mutable fields and serializes the public read methods; its Wait/PulseAll pair
        /// carries the receiver-detected and device-disconnected wake-ups.
        /// </summary>
        private readonly AsyncMonitor _instanceFieldMonitor = new AsyncMonitor();
        private readonly IDigitalReceiverMemoryDecoder _memoryDecoder;
        /// <summary>
        /// Most recent receiver status, null until the first direct read or status event. It is
        /// written only while the monitor is held, and it decides both the presence answer and when
        /// the wait loop exits.
        /// </summary>
        private IRicGetStatusV1Response _lastReceiverStatus;
        private bool _subscribedToEventsAndPollingEnabled;
        private readonly IDeviceConnection _deviceConnection;
        /// <summary>
        /// Starts true and changes only through BLE connect and disconnect events, so for any other
        /// connection type it stays true.
        /// </summary>
        private bool _isDeviceConnected = true;
        private bool _disposed;

        public LamarrDigitalReceiverIdentification(IRicGetStatusV1Command readReceiverStatusCommand,
            IEnsSubscribeV1Command subscribeToEventsCommand,
            IPiccoloEventNotificationServiceNotifier eventNotifier,
            ISysReadMemoryV1Command systemReadMemoryCommand,
            ISysWriteMemoryV1Command systemWriteMemoryCommand,
            IRicSetControlFlagsV1aCommand receiverSetControlFlagsCommand,
            IDigitalReceiverMemoryDecoder memoryDecoder = null,
            ICategorizedLogger logger = null,
            IDeviceConnection deviceConnection = null)
        {
            // Every command, the notifier and the device connection are required; only the decoder
            // and the logger may be null.
            _eventNotifier = eventNotifier.ThrowIfNull(nameof(eventNotifier));
            _readReceiverStatusCommand = readReceiverStatusCommand.ThrowIfNull(nameof(readReceiverStatusCommand));
            _subscribeToEventsCommand = subscribeToEventsCommand.ThrowIfNull(nameof(subscribeToEventsCommand));
            _systemReadMemoryCommand = systemReadMemoryCommand.ThrowIfNull(nameof(systemReadMemoryCommand));
            _systemWriteMemoryCommand = systemWriteMemoryCommand.ThrowIfNull(nameof(systemWriteMemoryCommand));
            _receiverSetControlFlagsCommand = receiverSetControlFlagsCommand.ThrowIfNull(nameof(receiverSetControlFlagsCommand));
            // Falls back to a logger that discards output, so later logging calls need no null
            // check.
            _logger = logger ?? DiscardCategorizedLogger.Common;
            // Unless a decoder is injected, one is built over the same memory read and write
            // commands this instance holds.
            _memoryDecoder = memoryDecoder ?? new DigitalReceiverMemoryDecoder(_systemReadMemoryCommand, _systemWriteMemoryCommand, _logger);
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));

            // Only BLE connections report connection changes; their handlers feed
            // _isDeviceConnected, which the wait loop checks after every wake-up.
            if (_deviceConnection is IBleDeviceConnection bleDeviceConnection)
            {
                bleDeviceConnection.Disconnected += BleDeviceDisconnected;
                bleDeviceConnection.Connected += BleDeviceConnected;
            }

            // Attached last, after all fields are set, because a status event can arrive as soon
            // as the handler is registered.
            eventNotifier.PiccoloEventReceived += ReceiverStatusChanged;
        }

        /// <summary>
        /// Connection state is written under the monitor, so the wait loop reads a consistent value
        /// after it wakes.
        /// </summary>
        private void BleDeviceConnected(object sender, EventArgs e)
        {
            using (_instanceFieldMonitor.Enter())
            {
                _isDeviceConnected = true;
            }
        }

        private void BleDeviceDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            using (_instanceFieldMonitor.Enter())
            {
                _isDeviceConnected = false;

                // try to break out of infinite lock waits to unblock any current tasks that are not aware of device's detached state
                _instanceFieldMonitor.PulseAll();
            }
        }

        /// <summary>
        /// Serialized with reads through the monitor; with a null timeout it returns the cached or
        /// freshly read state without waiting.
        /// </summary>
        public async Task<bool> GetIsReceiverPresentAsync(CancellationToken cancellationToken = default,
            TimeSpan? maxWaitForReceiverPresent = null)
        {
            // The monitor stays held for the whole check; if the check has to wait, WaitAsync
            // gives it up until a pulse, so status events can still be recorded in the meantime.
            using (await _instanceFieldMonitor.EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                return await ReadReceiverDetectedWithTimeout(cancellationToken, maxWaitForReceiverPresent)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the digital receiver's information and determines which fields are populated.
        /// </summary>
        /// <param name="confirmReceiverPresenceBeforeReading">True if the receiver detected status must be <see cref="IRicGetStatusV1Response">RicGetStatus</see> must be read before memory; otherwise false. Defaults to true.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the method action.</param>
        /// <returns>An <see cref="IDigitalReceiverData"/> containing the receiver memory data.</returns>
        public Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(bool confirmReceiverPresenceBeforeReading = true,
            CancellationToken cancellationToken = default,
            TimeSpan? maxWaitForReceiverPresent = null,
            bool allowUnprogrammedReceivers = false)
        {
            // Builds the required field set from the flag. Example: allowUnprogrammedReceivers
            // false gives six types (ReceiverType, Side, CableSize, Manufacturer, PowerLevel,
            // ManufacturingData); true drops PowerLevel and ManufacturingData, leaving four.
            var requiredReceiverDataAreaValueTypes = new List<ReceiverDataAreaType>();         
            requiredReceiverDataAreaValueTypes.AddRange(new[] { ReceiverDataAreaType.ReceiverType, ReceiverDataAreaType.Side, ReceiverDataAreaType.CableSize, ReceiverDataAreaType.Manufacturer });
            if (!allowUnprogrammedReceivers)
            {
                requiredReceiverDataAreaValueTypes.AddRange(new[] { ReceiverDataAreaType.PowerLevel, ReceiverDataAreaType.ManufacturingData });
            }
            // Forwards to the params overload, which takes the monitor itself; this overload must
            // not take it first, or the inner call would wait on a lock already held.
            return ReadDigitalReceiverInformationAsync(confirmReceiverPresenceBeforeReading, cancellationToken, maxWaitForReceiverPresent, requiredReceiverDataAreaValueTypes.ToArray());
        }

        /// <summary>
        /// Reads the digital receiver's information and determines which fields are populated.
        /// </summary>
        /// <param name="confirmReceiverPresenceBeforeReading">True if the receiver detected status must be <see cref="IRicGetStatusV1Response">RicGetStatus</see> must be read before memory; otherwise false. Defaults to true.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the method action.</param>
        /// <returns>An <see cref="IDigitalReceiverData"/> containing the receiver memory data.</returns>
        public async Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(bool confirmReceiverPresenceBeforeReading = true,
            CancellationToken cancellationToken = default,
            TimeSpan? maxWaitForReceiverPresent = null,
            params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes)
        {
            using (await _instanceFieldMonitor.EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                // With confirmation, the cached or awaited presence state decides; a missing
                // receiver throws, and the message includes the last known status.
                if (confirmReceiverPresenceBeforeReading)
                {
                    if (!await ReadReceiverDetectedWithTimeout(cancellationToken, maxWaitForReceiverPresent).ConfigureAwait(false))
                    {
                        throw new InvalidOperationException($"Receiver is not present. Receiver subservice flags (if any): {_lastReceiverStatus}");
                    }
                }
                else
                {
                    // Without confirmation, a single status read checks only the Ready bit; it
                    // does not wait for a receiver and does not update the cached status.
                    var receiverStatus = await _readReceiverStatusCommand.GetStatusAsync().ConfigureAwait(false);
                    if (!receiverStatus.Ready)
                    {
                        _logger.Warn($"The receiver subservice ready bit was not set in the response to RicGetStatus. This device likely does not support digital receivers.");
                        throw new InvalidOperationException($"The device's RIC subservice is not ready to receive commands, and may not support digital receivers.");
                    }
                }

                // Decoding runs while the monitor is held, so it never overlaps another read or
                // presence check on this instance.
                return await _memoryDecoder.ReadReceiverIdentificationAsync(requiredReceiverDataAreaValueTypes)
                    .ConfigureAwait(false);
            }
        }

        public async Task SubscribeToReceiverStatusChangedEventsIfNeededAsync()
        {
            // Takes the monitor without a cancellation token, so the caller cannot abandon this
            // call while another call holds the monitor.
            using (await _instanceFieldMonitor.EnterAsync().ConfigureAwait(false))
            {
                await SubscribeToReceiverStatusEventsIfRequired().ConfigureAwait(false);
            }
        }

        public event EventHandler<bool> ReceiverPresentChanged;

        /// <summary>
        /// Checks its arguments and hands off to the decoder without taking the monitor, so this
        /// call is not serialized with reads.
        /// </summary>
        public async Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel, CustomCasedReceiverModel model)
        {
            digitalReceiverData.ThrowIfNull(nameof(digitalReceiverData));
            powerLevel.ThrowIfNull(nameof(powerLevel));
            model.ThrowIfNull(nameof(model));

            await _memoryDecoder.InitializeCustomCasedReceiverPowerSettingAsync(digitalReceiverData, powerLevel, model).ConfigureAwait(false);
        }

        private async Task<bool> ReadReceiverDetectedWithTimeout(CancellationToken cancellationToken = default,
            TimeSpan? maxWaitForReceiverPresent = null)
        {
            // Cancellation is honoured before any device traffic.
            cancellationToken.ThrowIfCancellationRequested();
            // Subscription is ensured before the first status read; according to the comment
            // below, the device answers a subscribe with an initial status event, which
            // ReceiverStatusChanged stores.
            await SubscribeToReceiverStatusEventsIfRequired().ConfigureAwait(false);

            if (_lastReceiverStatus == null)
            {
                // Only the first call reads status directly; later calls rely on the cached value
                // that events keep current.
                _lastReceiverStatus = await _readReceiverStatusCommand.GetStatusAsync().ConfigureAwait(false);
                var isDetected = _lastReceiverStatus.RicDetected;
                // Raised on the thread pool instead of inline, so handlers do not run while this
                // method holds the monitor.
                Task.Run(() => this.ReceiverPresentChanged?.Invoke(this, isDetected));

                // We got the status for the first time and Lamarr sends an initial receive status event on subscribe, so just return if detected.
                if (isDetected)
                {
                    return true;
                }
            }

            // If the receiver isn't already detected and a wait timeout is provided, register a connect
            // event and poll for it. We interrupt the delay if it occurs.
            if (maxWaitForReceiverPresent != null && _lastReceiverStatus?.RicDetected != true)
            {
                // A token linked to the caller's token lets the method cancel its leftover delay
                // or wait without cancelling the caller's own token.
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    var startTime = DateTime.Now;
                    var remainingWaitDuration = maxWaitForReceiverPresent.Value;

                    var infiniteWaitDuration = remainingWaitDuration == Timeout.InfiniteTimeSpan;
                    // This is a loop because a wake-up does not guarantee detection: a pulse can
                    // also come from a BLE disconnect.
                    while (_lastReceiverStatus?.RicDetected != true)
                    {
                        if (infiniteWaitDuration == false)
                        {
                            var timeElapsed = (DateTime.Now - startTime);
                            remainingWaitDuration -= timeElapsed;

                            if (remainingWaitDuration <= TimeSpan.Zero)
                            {
                                // Time elaspsed; break and query again one last time and return whatever status we have.
                                break;
                            }
                        }

                        // WaitAsync releases the monitor while waiting and takes it back before
                        // completing; this is what lets ReceiverStatusChanged store a new status
                        // and pulse.
                        var ensEventReceivedEvent = _instanceFieldMonitor.WaitAsync(linkedCts.Token);

                        if (infiniteWaitDuration == false)
                        {
                            // Wait for the event received event or thedelay to run to completion, whichever comes first.
                            var delayTask = Task.Delay(remainingWaitDuration, linkedCts.Token);
                            await Task.WhenAny(delayTask, ensEventReceivedEvent).ConfigureAwait(false);

                            // Ensure the action didn't cancel and throw an exception if it did.
                            // This should occur whether it was our link being cancelled or the top cancellation token being cancelled.
                            linkedCts.Cancel();
                            try
                            {
                                await ensEventReceivedEvent.ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                                when (cancellationToken.IsCancellationRequested == false)
                            {
                                // swallow... some operation probably just finished and thus our linked token was cancelled
                            }
                        }
                        else
                        {
                            // With no deadline, only a pulse or cancellation of the caller's token
                            // ends this await.
                            await ensEventReceivedEvent.ConfigureAwait(false);
                        }

                        // Checked after every wake-up, because a disconnect pulse or disposal must
                        // end the wait instead of looping back into it.
                        if (_disposed)
                        {
                            throw new ObjectDisposedException(nameof(LamarrDigitalReceiverIdentification));
                        }                        
                        if (!_isDeviceConnected)
                        {
                            // The address appears only when the connection implements
                            // IHasDeviceAddress; otherwise that part of the message is blank.
                            throw new InvalidOperationException($"Cannot wait for a receiver state change when {(_deviceConnection as IHasDeviceAddress)?.DeviceAddress} is not connected.");
                        }
                    }
                }
            }

            // Returns the cached status after any wait; no status at all counts as not present.
            return _lastReceiverStatus?.RicDetected ?? false;
        }

        /// <summary>
        /// Runs on whatever thread raises the notification; notifications that carry no receiver
        /// status are ignored.
        /// </summary>
        private void ReceiverStatusChanged(object sender, IPiccoloEventNotification e)
        {
            if (e.TryGetReceiverStatus(out var receiverStatus))
            {
                var fireReceiverChanged = false;
                var ricDetected = false;
                // Uses the synchronous Enter, so the raising thread blocks while a read or
                // presence check holds the monitor outside WaitAsync.
                using (_instanceFieldMonitor.Enter())
                {
                    var previousStatus = _lastReceiverStatus;
                    _lastReceiverStatus = receiverStatus;

                    ricDetected = _lastReceiverStatus.RicDetected;
                    // A change is reported when detection flips, and always for the first status.
                    // Example: with no previous status and ricDetected false, the test is false !=
                    // true, so the event fires; with previous true and now true, no event fires.
                    fireReceiverChanged = ricDetected != (previousStatus?.RicDetected ?? !ricDetected);

                    // Waiters are pulsed only on detection; a not-detected status leaves them
                    // waiting.
                    if (ricDetected)
                    {
                        _instanceFieldMonitor.PulseAll();
                    }
                }

                if (fireReceiverChanged)
                {
                    // Raised after the monitor is released, so a handler that calls back into this
                    // instance does not wait on a lock this thread holds.
                    this.ReceiverPresentChanged?.Invoke(this, ricDetected);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
