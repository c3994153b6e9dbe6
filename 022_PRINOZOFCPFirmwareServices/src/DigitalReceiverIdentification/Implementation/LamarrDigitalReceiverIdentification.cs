using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using Nito.AsyncEx;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.Implementation
{
    /// <summary>
    /// Base implementation for digital receiver identification using the Piccolo protocol on Lamarr and newer
    /// platforms. This allows the reading of the receiver's memory and the retrieval of custom cased receiver package
    /// downloads.
    /// </summary>
    public partial class LamarrDigitalReceiverIdentification : IDigitalReceiverIdentification, IDisposable
    {
        private readonly IPiccoloEventNotificationServiceNotifier _eventNotifier;
        private readonly IRicGetStatusV1Command _readReceiverStatusCommand;
        private readonly IEnsSubscribeV1Command _subscribeToEventsCommand;
        private readonly ISysReadMemoryV1Command _systemReadMemoryCommand;
        private readonly ISysWriteMemoryV1Command _systemWriteMemoryCommand;
        private readonly IRicSetControlFlagsV1aCommand _receiverSetControlFlagsCommand;
        private readonly ICategorizedLogger _logger;
        private readonly IDigitalReceiverMemoryDecoder _memoryDecoder;
        private readonly IDigitalReceiverMemoryEncoder _memoryEncoder;
        private readonly IDeviceConnection _deviceConnection;
        private readonly AsyncMonitor _instanceFieldMonitor = new AsyncMonitor();
        private bool _subscribedToEventsAndPollingEnabled;
        private IRicGetStatusV1Response _lastReceiverStatus;
        private bool _isDeviceConnected = true;
        private bool _disposed;

        /// <summary>
        /// Constructs a new <see cref="LamarrDigitalReceiverIdentification"/> class. The <paramref
        /// name="readReceiverStatusCommand"/> and <paramref name="subscribeToEventsCommand"/> parameters are used in
        /// conjunction with the <paramref name="eventNotifier"/> parameter to read the receiver's status and then
        /// monitor for changes to the receiver detection status.
        /// </summary>
        /// <param name="readReceiverStatusCommand">READ_RECEIVER_STATUS command.</param>
        /// <param name="subscribeToEventsCommand">Command to subscribe to events.</param>
        /// <param name="eventNotifier">Notifier which publishes events.</param>
        /// <param name="systemReadMemoryCommand">System read memory command for use retrieving data from NVM.</param>
        /// <param name="systemWriteMemoryCommand">System write memory command for use writing data to NVM.</param>
        /// <param name="receiverSetControlFlagsCommand">Command to set control flags for various receiver responses to
        /// add fields to the responses being requested.</param>
        /// <param name="memoryDecoder">Optional parameter to provide a decoder for receiver memory when reading. If not
        /// provided, uses the <paramref name="systemReadMemoryCommand"/> to do the read and decode the memory.</param>
        /// <param name="logger">Optional logger to log unusual activity to.</param>
        /// <param name="deviceConnection">The device the identification is apply for. If specified to a Bluetooth
        /// device connection object, the potential to wait on receiver connection status changes will throw an
        /// exception if the device is disconnected. Otherwise, the wait will block until the triggering event occurs or
        /// the wait is cancelled.</param>
        /// <param name="tlvCodecFactory">The type-length-value codec factory.</param>
        /// <param name="memoryEncoder">Optional parameter to provide a model for the receiver memory encoding
        /// behaviors, allowing the user to write digital receiver TLVs.</param>
        /// <exception cref="ArgumentNullException"><paramref name="readReceiverStatusCommand"/> or <paramref
        /// name="subscribeToEventsCommand"/> is <c>null</c>.</exception>
        public LamarrDigitalReceiverIdentification(
                IRicGetStatusV1Command readReceiverStatusCommand,
                IEnsSubscribeV1Command subscribeToEventsCommand,
                IPiccoloEventNotificationServiceNotifier eventNotifier,
                ISysReadMemoryV1Command systemReadMemoryCommand,
                ISysWriteMemoryV1Command systemWriteMemoryCommand,
                IRicSetControlFlagsV1aCommand receiverSetControlFlagsCommand,
                IDigitalReceiverMemoryDecoder memoryDecoder = null,
                ICategorizedLogger logger = null,
                IDeviceConnection deviceConnection = null,
                IReceiverDataTypeLengthValueCodecFactory tlvCodecFactory = null,
                IDigitalReceiverMemoryEncoder memoryEncoder = null)
        {
            _eventNotifier = eventNotifier.ThrowIfNull(nameof(eventNotifier));
            _readReceiverStatusCommand = readReceiverStatusCommand.ThrowIfNull(nameof(readReceiverStatusCommand));
            _subscribeToEventsCommand = subscribeToEventsCommand.ThrowIfNull(nameof(subscribeToEventsCommand));
            _systemReadMemoryCommand = systemReadMemoryCommand.ThrowIfNull(nameof(systemReadMemoryCommand));
            _systemWriteMemoryCommand = systemWriteMemoryCommand.ThrowIfNull(nameof(systemWriteMemoryCommand));
            _receiverSetControlFlagsCommand =
                    receiverSetControlFlagsCommand.ThrowIfNull(nameof(receiverSetControlFlagsCommand));
            _logger = logger ?? DiscardCategorizedLogger.Common;
            _memoryDecoder = memoryDecoder ?? new DigitalReceiverMemoryDecoder(
                    _systemReadMemoryCommand,
                    _logger,
                    tlvCodecFactory);
            _memoryEncoder = memoryEncoder ?? new DigitalReceiverMemoryEncoder(
                    _systemWriteMemoryCommand,
                    _systemReadMemoryCommand,
                    _logger,
                    tlvCodecFactory);
            // Every other dependency is assigned first, so a null connection throws only after the
            // decoder and encoder have been built; nothing has been subscribed yet, so no handler
            // is left attached on this path.
            _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));

            // Only Bluetooth connections report connect and disconnect, so for any other
            // connection _isDeviceConnected stays true and a wait is ended only by a status event,
            // the deadline or cancellation.
            if (_deviceConnection is IBleDeviceConnection bleConnection)
            {
                bleConnection.Disconnected += BleDeviceDisconnected;
                bleConnection.Connected += BleDeviceConnected;
            }

            // This subscription is made last so the instance never handles events before all
            // fields are set.
            eventNotifier.PiccoloEventReceived += ReceiverStatusChanged;
        }

        /// <summary>
        /// The flag is written under the monitor because the wait loop reads it while holding the
        /// same monitor.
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
                // PulseAll wakes any caller waiting for a receiver status change, so it can see
                // the cleared flag and throw instead of waiting forever.
                _instanceFieldMonitor.PulseAll();
            }
        }

        /// <summary>
        /// Checks if the receiver is present gets a boolean
        /// representing the currently connected receiver detection status. If the <see
        /// cref="maxWaitForReceiverPresent"/> is not specified, the return value indicates if the device is in the set
        /// of receiver subservice flags. If <see cref="maxWaitForReceiverPresent"/> is specified, it may wait up to an
        /// additional defined time if the device is not initially in the set of receiver subservice flags. Specifying
        /// <see langword="null"/> for the <see cref="maxWaitForReceiverPresent"/> parameter is equivalent to indefinite
        /// wait.
        ///
        /// Supplying the <paramref name="cancellationToken"/> may cancel an asynchronous operation. If the
        /// <paramref name="cancellationToken"/> is cancelled, this method will throw a <see
        /// cref="OperationCanceledException" />.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel an asynchronous operation with.
        /// </param>
        /// <param name="maxWaitForReceiverPresent">Optional configuration to wait a specified amount for receiver
        /// present, or null to poll indefinitely. Useful if this component needs to wait for the status to change
        /// from <see cref="ReceiverDetectionStatus.NotDetected"/> or <see cref="ReceiverDetectionStatus.Pending"/> to
        /// <see cref="ReceiverDetectionStatus.Detected"/>.</param>
        /// <returns>A task whose result is a value indicating if the receiver is present.</returns>
        public async Task<bool> GetIsReceiverPresentAsync(
                CancellationToken cancellationToken = default,
                TimeSpan? maxWaitForReceiverPresent = null)
        {
            // The whole check runs under the monitor so it cannot interleave with a read or with
            // the event handler updating _lastReceiverStatus.
            using var lockHandle = await _instanceFieldMonitor.EnterAsync(cancellationToken).ConfigureAwait(false);
            return await ReadReceiverDetectedWithTimeout(cancellationToken, maxWaitForReceiverPresent)
                    .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(
                bool confirmReceiverPresenceBeforeReading = true,
                CancellationToken cancellationToken = default,
                TimeSpan? maxWaitForReceiverPresent = null,
                bool allowUnprogrammedReceivers = false)
        {
            // These four areas are always required; a programmed receiver must also have power
            // level and manufacturing data.
            var requiredReceiverDataAreaValueTypes = new System.Collections.Generic.List<ReceiverDataAreaType>();
            requiredReceiverDataAreaValueTypes.AddRange(new[]
            {
                ReceiverDataAreaType.ReceiverType, ReceiverDataAreaType.Side, ReceiverDataAreaType.CableSize,
                ReceiverDataAreaType.Manufacturer
            });
            if (!allowUnprogrammedReceivers)
            {
                requiredReceiverDataAreaValueTypes.AddRange(new[]
                {
                    ReceiverDataAreaType.PowerLevel, ReceiverDataAreaType.ManufacturingData
                });
            }

            return ReadDigitalReceiverInformationAsync(confirmReceiverPresenceBeforeReading,
                    cancellationToken,
                    maxWaitForReceiverPresent,
                    requiredReceiverDataAreaValueTypes.ToArray());
        }

        /// <summary>
        /// Retrieves information from the connected digital receiver system, returning the data in an immutable <see
        /// cref="IDigitalReceiverData"/> object. If the <paramref name="confirmReceiverPresenceBeforeReading"/> is not
        /// set, the digital receiver reported status is not validated before reading. If <paramref
        /// name="confirmReceiverPresenceBeforeReading"/> is set, the digital receiver reported status is read, which
        /// may contain flags indicating whether a receiver is attached which may allow the attempt to read package
        /// information to avoid an exception or verification that a receiver download is in progress. If <paramref
        /// name="maxWaitForReceiverPresent"/> is specified, the operation may wait up to the specified timeout for a
        /// change in receiver status to <see cref="ReceiverDetectionStatus.Detected"/>.
        /// </summary>
        /// <param name="confirmReceiverPresenceBeforeReading">True if the identification object should confirm
        /// whether the receiver is inserted before attempting to read. Allows the identification API to aggregate and
        /// abstract out the receiver online check.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel an asynchronous operation with.
        /// </param>
        /// <param name="maxWaitForReceiverPresent">Optional configuration to wait a specified amount for receiver
        /// present, or null to poll indefinitely. Useful if this component needs to wait for the status to change
        /// from <see cref="ReceiverDetectionStatus.NotDetected"/> or <see cref="ReceiverDetectionStatus.Pending"/> to
        /// <see cref="ReceiverDetectionStatus.Detected"/>.</param>
        /// <param name="requiredReceiverDataAreaValueTypes">List of data area value types to read, all of which are
        /// required. Any area value type not provided may be unreadable from the returned receiver data. The list is
        /// left empty to allow the returned receiver data class to decide if it can gracefully handle missing data
        /// value types.</param>
        /// <returns>A task whose result is receiver identification information from the digital receiver.</returns>
        public async Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(
                bool confirmReceiverPresenceBeforeReading = true,
                CancellationToken cancellationToken = default,
                TimeSpan? maxWaitForReceiverPresent = null,
                params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes)
        {
            // The lock is held through the presence check and the memory read, so concurrent reads
            // run one after another.
            using var lockHandle = await _instanceFieldMonitor.EnterAsync(cancellationToken).ConfigureAwait(false);
            if (confirmReceiverPresenceBeforeReading)
            {
                if (!await ReadReceiverDetectedWithTimeout(cancellationToken, maxWaitForReceiverPresent)
                        .ConfigureAwait(false))
                {
                    throw new InvalidOperationException($"Receiver is not present. Receiver subservice flags" +
                                                        $" (if any): {_lastReceiverStatus}");
                }
            }
            else
            {
                // Without the presence check, the subservice Ready bit is still checked, so
                // devices without digital receiver support fail with a clear message instead of a
                // failed memory read.
                var isDigitalReceiverResponseSupported =
                        (await _readReceiverStatusCommand.GetStatusAsync().ConfigureAwait(false)).Ready;
                if (!isDigitalReceiverResponseSupported)
                {
                    _logger.Warn("The receiver subservice ready bit was not set in the response to RicGetStatus. This " +
                                 "device likely does not support digital receivers.");
                    throw new InvalidOperationException("The device's RIC subservice is not ready to receive " +
                                                        "commands, and may not support digital receivers.");
                }
            }

            // The decoder reads with the required area types; an empty array leaves it to the
            // returned data to handle missing areas.
            return await _memoryDecoder.ReadReceiverIdentificationAsync(requiredReceiverDataAreaValueTypes)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes to receiver status events. See <see cref="ReceiverPresentChanged"/> for information about the
        /// event.
        /// </summary>
        /// <returns>A task for the asynchronous operation.</returns>
        public async Task SubscribeToReceiverStatusChangedEventsIfNeededAsync()
        {
            using var lockHandle = await _instanceFieldMonitor.EnterAsync().ConfigureAwait(false);
            await SubscribeToReceiverStatusEventsIfRequired().ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the power level and model for the custom cased receiver, and updates the stored detection status as
        /// well.
        /// </summary>
        /// <param name="digitalReceiverData">The digital receiver data.</param>
        /// <param name="powerLevel">The power level of the custom cased receiver.</param>
        /// <param name="model">The digital custom cased receiver model.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="digitalReceiverData"/>, <paramref
        /// name="powerLevel"/>, or <paramref name="model"/> is <c>null</c>.</exception>
        public async Task InitializeCustomCasedReceiverPowerSettingAsync(
                IDigitalReceiverData digitalReceiverData,
                PRINOZO.TeldeLia.Definition.ProductStructures.ReceiverPowerLevel powerLevel,
                PRINOZO.TeldeLia.Definition.ProductStructures.CustomCasedReceiverModel model)
        {
            // powerLevel and model are checked here too, so a null fails with this method's
            // parameter names before the encoder is called.
            digitalReceiverData.ThrowIfNull(nameof(digitalReceiverData));
            powerLevel.ThrowIfNull(nameof(powerLevel));
            model.ThrowIfNull(nameof(model));

            await _memoryEncoder.InitializeCustomCasedReceiverPowerSettingAsync(
                        digitalReceiverData,
                        powerLevel,
                        model)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Checks if the receiver is present gets a boolean representing the currently connected receiver detection
        /// status. If the <see cref="maxWaitForReceiverPresent"/> is not specified, the return value indicates if the
        /// device is in the set of receiver subservice flags. If <see cref="maxWaitForReceiverPresent"/> is specified,
        /// it may wait up to an additional defined time if the device is not initially in the set of receiver
        /// subservice flags. Specifying <see langword="null"/> for the <see cref="maxWaitForReceiverPresent"/>
        /// parameter is equivalent to indefinite wait.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel an asynchronous operation with.
        /// </param>
        /// <param name="maxWaitForReceiverPresent">Optional configuration to wait a specified amount for receiver
        /// present, or null to poll indefinitely. Useful if this component needs to wait for the status to change
        /// from <see cref="ReceiverDetectionStatus.NotDetected"/> or <see cref="ReceiverDetectionStatus.Pending"/> to
        /// <see cref="ReceiverDetectionStatus.Detected"/>.</param>
        /// <returns>A task whose result is a value indicating if the receiver is present.</returns>
        private async Task<bool> ReadReceiverDetectedWithTimeout(
                CancellationToken cancellationToken = default,
                TimeSpan? maxWaitForReceiverPresent = null)
        {
            // The caller must hold _instanceFieldMonitor, because the monitor's WaitAsync below
            // needs it and the status fields are read under it.
            cancellationToken.ThrowIfCancellationRequested();

            // Subscribing first means an event that arrives during the first status read is not
            // lost.
            await SubscribeToReceiverStatusEventsIfRequired().ConfigureAwait(false);

            // The device is queried only until a first status is known; after that, status comes
            // from events.
            if (_lastReceiverStatus is null)
            {
                // The field is updated before anything is raised, so handlers and later calls see
                // the fresh status.
                _lastReceiverStatus = await _readReceiverStatusCommand.GetStatusAsync().ConfigureAwait(false);
                var isReceiverPresent = _lastReceiverStatus.RicDetected;

                // Raise the event opportunistically. Handling the event must be no-blocking and must not depend on the
                // ability to interact with the device.
                _ = Task.Run(() => ReceiverPresentChanged?.Invoke(this, isReceiverPresent));

                // With no status cached and no receiver, the code falls through to the wait; a
                // null timeout skips the wait and returns false.
                if (isReceiverPresent)
                {
                    return true;
                }
            }

            // A null timeout means no wait at all here, which differs from the doc text;
            // Timeout.InfiniteTimeSpan is what gives an unbounded wait.
            if (maxWaitForReceiverPresent.HasValue && _lastReceiverStatus?.RicDetected != true)
            {
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // DateTime.Now is the wall clock, so a system clock change moves the deadline.
                var startTime = DateTime.Now;
                var remainingWaitDuration = maxWaitForReceiverPresent.Value;
                var infiniteWaitDuration = remainingWaitDuration == Timeout.InfiniteTimeSpan;
                while (_lastReceiverStatus?.RicDetected != true)
                {
                    if (!infiniteWaitDuration)
                    {
                        // Elapsed time is always measured from the first start, not from the last
                        // loop pass, so repeated wakeups take away more than the real elapsed
                        // time. For example, with 10 s and wakeups at 2 s and 5 s, the remaining
                        // time is 8 s and then 1 s, not 5 s.
                        remainingWaitDuration -= DateTime.Now - startTime;

                        if (remainingWaitDuration <= TimeSpan.Zero)
                        {
                            break;
                        }
                    }

                    // WaitAsync releases the monitor while waiting and takes it back before
                    // finishing, so the event handler can update the status and pulse.
                    var ensEventReceivedEvent = _instanceFieldMonitor.WaitAsync(linkedCts.Token);

                    // Short wait duration if finite.
                    if (!infiniteWaitDuration)
                    {
                        var delayTask = Task.Delay(remainingWaitDuration, linkedCts.Token);
                        await Task.WhenAny(delayTask, ensEventReceivedEvent).ConfigureAwait(false);
                        // This cancels whichever task is still pending; the linked source stays
                        // cancelled, so on a later loop pass both waits end at once.
                        linkedCts.Cancel();

                        try
                        {
                            // The wait is awaited so the monitor is held again before the fields
                            // are read; its cancellation is swallowed unless the caller's token
                            // caused it.
                            await ensEventReceivedEvent.ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancel was called from the parent's CancellationToken, and what caused the wait to be
                            // completed was not the receiver status changed, but cancellation.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                throw;
                            }
                        }
                    }
                    else
                    {
                        await ensEventReceivedEvent.ConfigureAwait(false);
                    }

                    // Disposal and a Bluetooth disconnect both pulse the monitor, and they are
                    // checked after every wake so a waiter does not loop on a dead instance.
                    if (_disposed)
                    {
                        throw new ObjectDisposedException(nameof(LamarrDigitalReceiverIdentification));
                    }

                    if (!_isDeviceConnected)
                    {
                        throw new InvalidOperationException($"Cannot wait for a receiver state change when" +
                                                            $" {((IHasDeviceAddress)_deviceConnection)?.DeviceAddress} " +
                                                            $"is not connected.");
                    }
                }
            }

            // A null status, which means the first read did not complete, counts as not present.
            return _lastReceiverStatus?.RicDetected ?? false;
        }

        /// <summary>
        /// Handles a receiver status event whenever a PICCOLO event is received, checking whether the event represents
        /// the receiver status, and if so updating the last receiver status. May raise the ENS event received event to
        /// notify service waits on the same instance of the receiver detection status changing.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event information.</param>
        private void ReceiverStatusChanged(object sender, IPiccoloEventNotification e)
        {
            // Events that carry no receiver status are ignored.
            if (!e.TryGetReceiverStatus(out var status))
            {
                return;
            }

            bool notifyService;
            IRicGetStatusV1Response oldReceiverStatus;
            bool isReceiverDetected;

            using (_instanceFieldMonitor.Enter())
            {
                oldReceiverStatus = _lastReceiverStatus;
                _lastReceiverStatus = status;
                isReceiverDetected = _lastReceiverStatus.RicDetected;
                // The status is compared to the previous one, so the first event always notifies,
                // and repeats of the same detection value do not.
                notifyService = isReceiverDetected != oldReceiverStatus?.RicDetected;

                // Waiters are woken only when the receiver is now detected; loss of detection
                // leaves them waiting until the deadline.
                if (isReceiverDetected)
                {
                    // Do not pulse the monitor if the receiver is not eligible to become detected.
                    _instanceFieldMonitor.PulseAll();
                }
            }

            // The event is raised outside the lock so handlers cannot block the monitor or
            // deadlock against it.
            if (notifyService)
            {
                ReceiverPresentChanged?.Invoke(this, isReceiverDetected);
            }
        }

        /// <summary>
        /// Raised when the detection status of the receiver changes outside of a call, letting the service know when
        /// the status changes, so it can verify. The parameter is set to true when the receiver is present.
        /// </summary>
        public event EventHandler<bool> ReceiverPresentChanged;

        /// <summary>
        /// Explicitly dispose the current object.
        /// </summary>
        public void Dispose() => Dispose(true);
    }
}
