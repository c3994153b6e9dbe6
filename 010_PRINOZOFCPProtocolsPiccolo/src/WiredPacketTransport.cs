using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Wired transport: one background loop polls the bus for response headers, and sends share a
    /// lock with it so a send never interleaves with a header-plus-payload read.
    /// </summary>
    public class WiredPacketTransport : PiccoloPacketTransport
    {
        private static readonly TimeSpan _pollingErrorRetryDelay = TimeSpan.FromSeconds(3); // The device may be off. If we are stuck in a loop of failure, we want to avoid spamming the I2C lines at weird times.
        private static readonly TimeSpan _defaultPollingDelay = TimeSpan.FromMilliseconds(1);
        private readonly AsyncLock _completePayloadAsyncLock = new AsyncLock();
        private readonly ICategorizedLogger _logger;
        private readonly IChecksumProtectedDeviceConnection _connection;
        private readonly IReadOnlyList<PiccoloServiceType> _servicePriorities;
        private readonly CancellationTokenSource _disposalTokenSource = new CancellationTokenSource();
        private readonly Task _responseDrainerTask;
        private readonly IDelayService _delayService;
        private readonly ICurrentTimeAccess _timeAccess;

        /// <summary>
        /// The wired line carries one service at a time.
        /// </summary>
        protected override bool EnableConcurrentServiceRequests => false;

        /// <summary>
        /// Initializes a new instance of <see cref="WiredPacketTransport"/>.
        /// </summary>
        /// <param name="connection">The wired connection to make transactions over.</param>
        /// <param name="servicePriorities">The ordering of services to process first, where the first element has the highest priority.</param>
        /// <param name="logger">The logger to record runtime information to.</param>
        /// <param name="interPacketTimeout">Optional. The timeout between packet delivery from sender to receiver, where the packet is not expected to ACK. If the bus still receives traffic during this timeout period, the timer resets.</param>
        /// <param name="delayService">Optional. The delay service implementation to use.</param>
        /// <param name="currentTimeAccess">Optional. Accesses the current date and time. This can be overriden with a custom implementation in unit tests.</param>
        /// <param name="deviceCacheOverride">Optional. The device cache override to use, or null to initialize a new one.</param>
        /// <param name="requestCompletionTimeout">The timeout between a start service request and the device response.</param>
        public WiredPacketTransport(IChecksumProtectedDeviceConnection connection, IReadOnlyList<PiccoloServiceType> servicePriorities, ICategorizedLogger logger, TimeSpan? interPacketTimeout = null, IDelayService delayService = null, ICurrentTimeAccess currentTimeAccess = null, ConcurrentDictionary<(string, DeviceAddress), SessionInfo> deviceCacheOverride = null, TimeSpan? requestCompletionTimeout = null)
            : base(connection, logger, interPacketTimeout, requestCompletionTimeout, deviceCacheOverride)
        {
            _connection = connection.ThrowIfNull(nameof(connection));
            _servicePriorities = servicePriorities.ThrowIfNull(nameof(servicePriorities));
            _logger = logger.ThrowIfNull(nameof(logger));
            _timeAccess = currentTimeAccess ?? CurrentTimeAccess.Common;
            _delayService = delayService ?? DelayService.Common;

            // An empty priority list would reject every response header, so construction fails
            // early.
            if (_servicePriorities.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(servicePriorities), "At least one service is expected.");
            }

            _responseDrainerTask = Task.Run (() => ResponseDrainerTaskRoutine());
        }

        private async Task ResponseDrainerTaskRoutine()
        {
            CancellationToken cancellationToken = _disposalTokenSource.Token;
            IDisposable completePayloadLock = null;
            // Each pass takes the bus lock, reads a three-byte header, and holds the lock through
            // the payload read when the header names a real service.
            while (!_disposalTokenSource.IsCancellationRequested)
            {
                try
                {
                    completePayloadLock = await _completePayloadAsyncLock.LockAsync(cancellationToken).ConfigureAwait(false); // Grab the lock before the I2C bus is handed to polling to avoid emitting a zero service while still waiting for the lock.
                    SetConnectionState(true);
                    await _delayService.DelayAsync(_defaultPollingDelay, cancellationToken).ConfigureAwait(false); // Allow time for other clients to acquire highest priority on the bus if recently released.
                    // Read as a header: the checksum connection answers a busy or retry header itself.
                    var header = (PacketHeader)await _connection.ReceiveAsync(3, isHeaderRead: true, cancellationToken: cancellationToken).ConfigureAwait(false);
                    // A zero service header means the device has nothing to send; the lock is
                    // released so senders can use the bus.
                    if (header.Service != PiccoloServiceType.Zero)
                    {
                        // After we read the header, don't allow poller to take the bus while we read the payload, it must follow.
                        await OnServiceResponseAvailableAsync(new RequestProcessingCompletedEventArgs(null, false, header)).ConfigureAwait(false);
                    }
                    else
                    {
                        // The finally block disposes the same handle again; a second Dispose on it
                        // must be harmless.
                        completePayloadLock?.Dispose();
                    }
                }
                catch (OperationCanceledException)
                {
                    SetConnectionState(false);
                    break;
                }
                catch (Exception ex)
                {
                    // Failures while idle are expected when the device is off, so they are only
                    // logged if something is waiting for a reply.
                    if (AreAnyRequestsInProgress())
                    {
                        _logger.Error($"{_connection.Side} {nameof(WiredPacketTransport)}: Caught {ex.Message} exception while calling PollConnectionAsync, {_pollingErrorRetryDelay.TotalSeconds} seconds before trying again.", ex);
                    }
                    
                    // If an exception was thrown, this service response is most likely not recoverable, so we throw exceptions into the task completion sources for awaiting requests.
                    SetExceptionOnAllIncompleteResponseTasks(ex); 
                    SetConnectionState(false);

                    // A NACK means the device did not answer on the bus, so polling stops at once
                    // without a reachability check.
                    bool instantlyStopPolling = ex is WiredDeviceI2CNackException || _disposalTokenSource.IsCancellationRequested;
                    try
                    {
                        if (!instantlyStopPolling)
                        {
                            // A failed connectivity check also stops polling, because the device
                            // state is then unknown.
                            instantlyStopPolling = !await _connection.IsConnectedAsync().ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex2)
                    {
                        instantlyStopPolling = true;
                        _logger.Debug($"Caught {ex2.Message} attempting to determine if {_connection.DeviceAddress} is still connected, stopping response polling.");
                    }

                    if (instantlyStopPolling)
                    {
                        _logger.Info($"The wired connection {_connection.DeviceAddress} is no longer known to be connected, stopping response polling.");
                        // Cancelling the shared source makes later sends and the dispose path see
                        // the loop as finished.
                        _disposalTokenSource.Cancel();
                        break;
                    }
                    else
                    {
                        try
                        {
                            // Waits on the disposal token, so disposal ends the back-off at once
                            // rather than after the full delay.
                            await Task.Delay(_pollingErrorRetryDelay, _disposalTokenSource.Token).ConfigureAwait(false);
                            continue;
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    completePayloadLock?.Dispose();
                }
            }
        }

        protected override async Task SendPacketAsync(Packet packet, CancellationToken cancellationToken = default)
        {
            // The same lock as the poller, so a packet never goes out between a response header
            // and its payload.
            using (await _completePayloadAsyncLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                await _connection.SendAsync(packet).ConfigureAwait(false);
            }
        }

        private async Task OnServiceResponseAvailableAsync(RequestProcessingCompletedEventArgs args, CancellationToken cancellationToken = default)
        {
            // Check for null errors.
            _logger.DataFromAid(_connection.DeviceAddress, PiccoloSessionId, isHeader: true, args.Header.ToArray());
            // args.Error is always null from the poller; this branch applies only to args built
            // with an error.
            if (args.Error != null)
            {
                _logger.Error("Poll request finished with an error.", args.Error);
                SetExceptionOnAllIncompleteResponseTasks(args.Error);
                return;
            }

            // An unknown service cannot be matched to a pending request, so every waiting request
            // fails rather than hanging.
            if (!_servicePriorities.Contains(args.Header.Service))
            {
                var ioException = new IOException($"Unrecognized service '{args.Header.Service}' received from device.");
                SetExceptionOnAllIncompleteResponseTasks(ioException); 
                return;
            }

            // The header is processed before the payload is read, so PayloadSize sets how many
            // bytes follow, e.g. a header with PayloadSize 12 is followed by a 12-byte read.
            ProcessResponseHeader(args.Header);
            try
            {
                PacketHeader header = args.Header;
                byte[] payload;
                if (header.PayloadSize > 0)
                {
                    payload = await _connection.ReceiveAsync(header.PayloadSize, isHeaderRead: false, cancellationToken: cancellationToken).ConfigureAwait(false);
                    _logger.DataFromAid(_connection.DeviceAddress, PiccoloSessionId, isHeader: false, payload.ToArray());
                }
                else
                {
                    payload = Array.Empty<byte>();
                }

                // A zero-size payload still completes the response with an empty array.
                ProcessDeviceResponse(payload);
            }
            catch (Exception ex)
            {
               SetConnectionState(false);
                SetExceptionOnAllIncompleteResponseTasks(ex); // If an exception was thrown, this service response is most likely not recoverable, so we throw exceptions into the task completion sources for awaiting requests.
            }
        }

        protected override void CleanUpTransportEventsAndResources()
        {
            // Cancellation must come first, or waiting for the drainer task would block until the
            // next bus failure.
            _disposalTokenSource.Cancel();
            try
            {
                // Blocks the calling thread until the loop exits.
                _responseDrainerTask.AwaitSynchronously();
            }
            catch
            {
                // Ignore any timeout exceptions or anything that might be calling Dispose on multiple transports.
            }
        }
    }
}
