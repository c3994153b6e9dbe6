/*
 * Sends Piccolo request packets through a subclass-supplied wire, matches the device's replies
 * back to the request pending on each service, and fans out unsolicited traffic.
 * ProcessPacketsAsync takes a per-service async lock and hands each packet to ProcessPacketAsync.
 * ProcessPacketAsync registers a ServiceResponseStatus in ResponseStatuses, sends the packet, arms
 * an inter-packet timer and awaits the status's task. The subclass feeds incoming data through
 * ProcessResponseHeader and ProcessDeviceResponse, which reassemble packets in a shared tracker.
 * Event-notification, multimodal, isochronous and real-time packets go to publications or a
 * stream; any other packet's payload is added to the pending status, which completes on the final
 * packet. A process-wide map allows one session per programmer serial number and device address;
 * Dispose drains requests, fails what is left and releases the map entry.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Subclasses supply the byte transport: they implement SendPacketAsync, feed every received
    /// header and payload back through ProcessResponseHeader and ProcessDeviceResponse, report link
    /// changes through SetConnectionState, and release their own resources in
    /// CleanUpTransportEventsAndResources, which Dispose calls once pending requests have drained.
    /// </summary>
    public abstract class PiccoloPacketTransport : IPacketTransport, IPiccoloEventNotificationServiceNotifier, IPiccoloMultimodalServiceNotifier, IPiccoloIsochronousStreamingServiceNotifier, IPiccoloStream, IDisposable
    {
        /// <summary>
        /// The three publications are built in the constructor around lambdas that raise the
        /// matching public event, and are disposed at the end of Dispose. The event is read when
        /// each item is delivered, not when the lambda is built, so handlers added after
        /// construction still receive later items.
        /// </summary>
        private readonly IAsyncQueuedPublication<IPiccoloEventNotification> _piccoloEnsPublication;
        private readonly IAsyncQueuedPublication<IMultimodalNotification> _piccoloMmsPublication;
        private readonly IAsyncQueuedPublication<IIssBaseStreamV1Notification> _piccoloIssPublication;

        /// <summary>
        /// Static and mutable, so the setting applies to every session registered after it changes.
        /// When true, each registration stores Environment.StackTrace in its SessionInfo, and a
        /// rejected second session's exception message includes the trace of the session that holds
        /// the device.
        /// </summary>
        public static bool CaptureStackTraceUponConstruction = false;

        /// <summary>
        /// One counter for every instance and every reservation in the process, advanced only
        /// through Interlocked.Increment. The first id handed out is 1, and an id is used up even
        /// when its registration is then rejected.
        /// </summary>
        private static int LatestSessionId = 0;

        /// <summary>
        /// The default registry of which session holds each (programmer serial number, device
        /// address) key. The constructor adds to it, and so does ReservePiccoloSessionForDevice.
        /// Dispose and the reservation's disposable remove from it. Both paths use this map unless
        /// an override is passed in.
        /// </summary>
        private static readonly ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo> StaticDeviceToSessionMap = new ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo>();

        /// <summary>
        /// <para>Reserves a Piccolo session on a device for the lifetime of the returned <see cref="IDisposable"/>.</para>
        /// <para>To have at most one exclusive <see cref="PiccoloPacketTransport"/> to communicate with a device over Piccolo, use this method and 
        /// maintain an instance of the returned <see cref="IDisposable"/>. Any attempt to construct a second <see cref="PiccoloPacketTransport"/> that is
        /// configured to communicate with the same device as one that was constructed during the time when an <see cref="IDisposable"/> object returned 
        /// from this method has not yet been disposed will result in an <see cref="InvalidOperationException"/> exception(s) being thrown to inform 
        /// developers of this programming error.</para>
        /// <para>Code that attempts to violate this policy is unsupported.</para>
        /// </summary>
        /// <returns>An <see cref="IDisposable"/> which must be alive for the lifetime of any <see cref="PiccoloPacketTransport"/> that 
        /// is constructed that should be an exclusive Piccolo session for development use. <see cref="PiccoloPacketTransport"/> does not
        /// hold a reference to the returned <see cref="IDisposable"/> and does not restrict its lifetime, so it is up to the 
        /// developer to ensure that it lives for as long as is required to make the reservation meaningful.</returns>
        public static IDisposable ReservePiccoloSessionForDevice(
            string programmerSerialNumber,
            DeviceAddress deviceAddress,
            ICategorizedLogger? logger = null,
            ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo>? sessionMapOverride = null)
        {
            // An empty serial number is rejected here as well as a null one. The constructor path
            // checks the serial only for null.
            programmerSerialNumber.ThrowIfNullOrEmpty(nameof(programmerSerialNumber));
            logger ??= Logger.Common().BindCategory(nameof(PiccoloPacketTransport));
            sessionMapOverride ??= StaticDeviceToSessionMap;

            // A reservation goes through the same registration as a transport. Passing true
            // changes only the log text. If the key is already held, this throws and no disposable
            // is returned. Otherwise any transport constructed later for the same key throws until
            // the disposable is disposed.
            var sessionId = AddSessionInfoToDeviceToSessionMap(programmerSerialNumber, deviceAddress, sessionMapOverride, logger, true);
            // The wrapper runs the removal at most once, however many times it is disposed. The
            // removal matches on the key alone, not on the session id it reserved.
            return new DisposableActionWrapper(
                () =>
                {
                    sessionMapOverride.TryRemove((programmerSerialNumber, deviceAddress), out var _);
                    logger.Info($"Removed reserved session ID {sessionId} from {nameof(PiccoloPacketTransport)} session ID map for device {deviceAddress}");
                });
        }

        /// <summary>
        /// Looks only at the static map, so sessions registered in an override map never count as
        /// active here.
        /// </summary>
        public static bool GetIsPiccoloSessionActiveForDevice(string programmerSerialNumber, DeviceAddress deviceAddress)
            => StaticDeviceToSessionMap.ContainsKey((programmerSerialNumber, deviceAddress));

        /// <summary>
        /// When false, LockServiceAsync maps every service onto the single lock keyed
        /// PiccoloServiceType.None, so request sequences on different services run one at a time.
        /// When true, each service has its own lock and services can have requests in flight
        /// together.
        /// </summary>
        protected abstract bool EnableConcurrentServiceRequests { get; }

        /// <summary>
        /// ProcessPacketAsync calls this once per packet, after the pending response status is
        /// registered. It does not return the reply; replies only arrive when the subclass passes
        /// received data to ProcessResponseHeader and ProcessDeviceResponse.
        /// </summary>
        protected abstract Task SendPacketAsync(Packet packet, CancellationToken cancellationToken = default);

        protected abstract void CleanUpTransportEventsAndResources();

        /// <summary>
        /// Taken from the shared LatestSessionId counter when the instance registers in the session
        /// map. It appears in log and exception messages and is passed to each service timer.
        /// </summary>
        public int PiccoloSessionId { get; }

        protected DeviceAddress DeviceAddress { get; }

        protected PiccoloPacketTransport(
            IDeviceConnection deviceConnection,
            ICategorizedLogger logger,
            TimeSpan? interPacketTimeout = default,
            TimeSpan? requestCompletionTimeout = default,
            ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo>? deviceCacheOverride = default,
            IPacketTransportCommunicationCounter? pendingRequestCounter = default)
        {
            // Defaults are 10 seconds between packets and 30 seconds for a whole request. After
            // the cap below, a 45-second inter-packet value with a 30-second request timeout
            // becomes 30 seconds.
            InterPacketTimeout = interPacketTimeout ?? TimeSpan.FromSeconds(DefaultInterPacketTimeoutDurationInSeconds);
            RequestCompletionTimeout = requestCompletionTimeout ?? TimeSpan.FromSeconds(DefaultRequestCompletionTimeoutDurationInSeconds);

            // Cap the 2nd-level service timeout to the 1st-level request timeout so requests which result
            // in a non-response defer to the 1st-level timeout, which is specific to the current request, vs. a 2nd-level 
            // timeout, which affects communication with the same partition.
            if (InterPacketTimeout > RequestCompletionTimeout)
                InterPacketTimeout = RequestCompletionTimeout;

            _logger = logger.ThrowIfNull(nameof(logger));
            deviceConnection.ThrowIfNull(nameof(deviceConnection));

            DeviceAddress = deviceConnection.DeviceAddress;
            // The serial number must be non-null because it forms part of the session-map key and
            // appears in the disposed-object message.
            _programmerSerialNumber = deviceConnection.ProgrammerId.SerialNumber.ThrowIfNull(nameof(deviceConnection.ProgrammerId.SerialNumber));

            _piccoloEnsPublication = new AsyncQueuedPublication<IPiccoloEventNotification>(notification => PiccoloEventReceived?.Invoke(this, notification), logger);
            _piccoloMmsPublication = new AsyncQueuedPublication<IMultimodalNotification>(notification => MultimodalNotificationReceived?.Invoke(this, notification), logger);
            _piccoloIssPublication = new AsyncQueuedPublication<IIssBaseStreamV1Notification>(notification => IsochronousStreamResponseReceived?.Invoke(this, notification), logger);

            // The field initializer has already pointed _deviceToSessionMap at the static map, so
            // an override only replaces it here, before the registration below uses it.
            if (deviceCacheOverride != null)
                _deviceToSessionMap = deviceCacheOverride;

            // Throws InvalidOperationException when another session already holds this programmer
            // and device pair. The tracker and request counter below are then never created.
            PiccoloSessionId = AddSessionInfoToDeviceToSessionMap(_programmerSerialNumber, DeviceAddress, _deviceToSessionMap, _logger, false);

            // The tracker receives SetExceptionOnIncompleteResponseTasks as a callback, which
            // gives it a way to fail pending requests.
            _responseBuffer = new PiccoloResponseTracker(logger, SetExceptionOnIncompleteResponseTasks);

            // This sets how long Dispose waits for in-flight requests when no counter is injected:
            // the request timeout plus 2 seconds. With the 30-second default that is 32 seconds.
            // An infinite request timeout falls back to 30 + 2 = 32 seconds so that disposal
            // cannot wait forever.
            pendingRequestCounter ??= new PacketTransportCommunicationCounter(
                disposeResponseMaxWaitDuration: RequestCompletionTimeout == Timeout.InfiniteTimeSpan
                    ? TimeSpan.FromSeconds(DefaultRequestCompletionTimeoutDurationInSeconds + 2)
                    : RequestCompletionTimeout + TimeSpan.FromSeconds(2));
            _pendingRequestCounter = pendingRequestCounter;
        }

        private static int AddSessionInfoToDeviceToSessionMap(
            string programmerSerialNumber,
            DeviceAddress deviceAddress,
            ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo> deviceToSessionMap,
            ICategorizedLogger logger,
            bool wasSessionIdManuallyReserved = false)
        {
            // The id is drawn before the map is consulted, so a rejected attempt still consumes
            // one.
            var newSessionId = Interlocked.Increment(ref LatestSessionId);
            logger.Info(FormattableString.Invariant($"Creating session {newSessionId} of {nameof(PiccoloPacketTransport)} for device {deviceAddress} on programmer serial number {programmerSerialNumber}; manually reserved session: {wasSessionIdManuallyReserved}."));
            // GetOrAdd is atomic per key. When two callers race for one device, only one
            // SessionInfo is stored, and the loser reads back the winner's id. The candidate
            // SessionInfo, including any stack-trace capture, is built even when the key is
            // already present.
            var sessionInfo = deviceToSessionMap.GetOrAdd((programmerSerialNumber, deviceAddress), new SessionInfo(newSessionId, CaptureStackTraceUponConstruction ? Environment.StackTrace : null));
            // Ids are unique within the process, so a different id in the map always means another
            // session got there first.
            if (sessionInfo.SessionId != newSessionId)
            {
                var stackTraceInfo = sessionInfo.StackTrace == null
                                         ? string.Empty
                                         : FormattableString.Invariant($"{Environment.NewLine}Stack trace when session {sessionInfo.SessionId} was constructed:{Environment.NewLine}{sessionInfo.StackTrace}");
                var exceptionMessage = FormattableString.Invariant($"Programming error: it is illegal to create a PiccoloPacketTransport as a 2nd Piccolo session for device {deviceAddress} before the prior session (ID {sessionInfo.SessionId}) is disposed.{stackTraceInfo}");
                logger.Error(exceptionMessage);
                throw new InvalidOperationException(exceptionMessage);
            }

            return newSessionId;
        }

        public event EventHandler<IPiccoloEventNotification> PiccoloEventReceived;

        public event EventHandler<IMultimodalNotification> MultimodalNotificationReceived;

        public event EventHandler<IIssBaseStreamV1Notification> IsochronousStreamResponseReceived;

        /// <summary>
        /// Every packet in the batch must target one service. The service lock is held across the
        /// whole batch, so a multi-packet request is never interleaved with another request on that
        /// lock. The result is each packet's response, joined in send order; real-time packets add
        /// nothing to it.
        /// </summary>
        public async Task<byte[]> ProcessPacketsAsync(IEnumerable<Packet> packets, CancellationToken cancellationToken = default)
        {
            // Null or empty input throws. The sequence is materialized once because it is
            // enumerated several times below.
            var packetCollection = packets.ThrowIfNullOrEmpty(nameof(packets)).AsReadOnlyCollection();
            var service = packetCollection.First().Header.Service;
            if (packetCollection.Any(packet => packet.Header.Service != service))
                throw new InvalidOperationException("Piccolo packets on different Piccolo services must be sent separately.");

            var responses = new List<byte[]>(packetCollection.Count);

            // The caller's token can cancel the wait for the lock. It is checked again after the
            // lock is taken in case it fired while the lock was being acquired.
            using (await LockServiceAsync(service, cancellationToken).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                foreach (var packet in packetCollection)
                {
                    // For a multi-packet batch the token is replaced with CancellationToken.None
                    // after the first packet, so only the lock wait and the first packet observe
                    // the caller's cancellation. A single packet keeps the caller's token.
                    responses.Add(await ProcessPacketAsync(packet, cancellationToken).ConfigureAwait(false));

                    // If send was canceled, the remaining packets should be sent regardless of the
                    // request's canceled state. Continuing to send packets should result in a
                    // timeout or other fault to be thrown.
                    if (packetCollection.Count > 1)
                        cancellationToken = CancellationToken.None;
                }

                return responses.Flatten();
            }
        }

        /// <summary>
        /// The payloads are copied to arrays while the response lock is held, so the caller
        /// receives data that later packets cannot change. Services with no status, no payload list
        /// or an empty payload are left out of the result.
        /// </summary>
        protected IReadOnlyDictionary<PiccoloServiceType, byte[]> GetSnapshotOfReceivedResponses()
        {
            Dictionary<PiccoloServiceType, byte[]> snapshot;

            lock (_responseFragmentFieldsLock)
            {
                snapshot = ResponseStatuses.ToDictionary(x => x.Key, x => x.Value?.ActiveResponsePayloads?.ToArray());
            }

            // ToList copies the keys to remove first, because removing entries from the dictionary
            // while the Where query is still enumerating it would throw.
            foreach (var key in snapshot.Where(x => x.Value == null || x.Value.Length == 0).Select(x => x.Key).ToList())
            {
                snapshot.Remove(key);
            }

            return snapshot;
        }



        /// <summary>
        /// Locks access to the target service's underlying queue, awaiting unlock before this method
        /// returns. This allows multiple PiccoloPacketCommunicable objects constructed on the same
        /// IServiceDefinition to share access to the underlying (singleton) service if they are created
        /// using the same IServiceDefinition object.
        /// </summary>
        /// <param name="piccoloServiceType">The Piccolo service to lock access to.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>An IDisposable lock. It is critical to unlock the service when finished performing the operation protected under the lock!</returns>
        private AwaitableDisposable<IDisposable> LockServiceAsync(PiccoloServiceType piccoloServiceType, CancellationToken cancellationToken = default)
        {
            // None is reused as the one shared key, which serializes all services behind a single
            // lock.
            if (!EnableConcurrentServiceRequests)
                piccoloServiceType = PiccoloServiceType.None;

            // The lookup and add are done separately. If another caller adds a lock for the same
            // key first, TryAdd fails and the winner's lock is read back, so every caller ends up
            // sharing one AsyncLock per key.
            if (!_serviceLocks.TryGetValue(piccoloServiceType, out var asyncLock))
            {
                asyncLock = new AsyncLock();
                if (!_serviceLocks.TryAdd(piccoloServiceType, asyncLock))
                    _serviceLocks.TryGetValue(piccoloServiceType, out asyncLock);
            }

            // The caller awaits this to take the lock, and disposing the returned object releases
            // it.
            return asyncLock.LockAsync(cancellationToken);
        }

        /// <summary>
        /// Passes the header to the same tracker that ProcessDeviceResponse fills with payload
        /// bytes. Both methods go through _responseFragmentFieldsLock, so a header cannot land in
        /// the middle of another packet's payload handling.
        /// </summary>
        protected void ProcessResponseHeader(in PacketHeader packetHeader)
        {
            // The response fragment fields are shared with the connection state handling and must be accessed under lock.
            lock (_responseFragmentFieldsLock)
                _responseBuffer.InitializeResponseFragmentFieldsFromHeaderBytes(in packetHeader);
        }

        /// <summary>
        /// Does nothing until the tracker reports that a whole packet has been assembled. It then
        /// timestamps the service's status and offers the packet to TryDispatchPiccoloEvent. If the
        /// packet is not dispatched there, its payload is added to the pending request. The finally
        /// block resets the tracker for every complete packet, including those that return early or
        /// throw.
        /// </summary>
        protected void ProcessDeviceResponse(byte[] data)
        {
            // The response fragment fields are shared with the connection state handling and must be accessed under lock.
            lock (_responseFragmentFieldsLock)
            {
                if (!_responseBuffer.BuildResponsePacketAndReturnTrueIfPacketIsComplete(data))
                    return;

                try
                {
                    // Update timestamp
                    var hasResponseStatus = ResponseStatuses.TryGetValue(
                        _responseBuffer.CurrentServiceType,
                        out var serviceResponseStatus);

                    // The timestamp is refreshed whenever a status exists for the service, even if
                    // the packet is then dispatched as a notification.
                    if (hasResponseStatus)
                        serviceResponseStatus.LastRequestResponseCommunicationTimestamp = DateTimeOffset.UtcNow;

                    // Dispatch is tried before the pending-request check. Packets on the four
                    // notification and stream services therefore never count as unexpected here,
                    // and never complete a request.
                    if (TryDispatchPiccoloEvent(_responseBuffer.CurrentResponsePacketHeader, _responseBuffer.CurrentResponsePayloadBytes))
                        return;

                    // A completed task means the request already finished, failed or timed out, so
                    // extra data for it is treated like data nobody asked for. That error passes a
                    // null service, which fails every pending request, not just this service's.
                    if (!hasResponseStatus || (serviceResponseStatus.ResponseReceptionTask.Task.IsCompleted))
                    {
                        // If there is no pending response list for this service, then either:
                        // a) a response was received without sending corresponding request to the aid, or
                        // b) there is a bug in the code that submits requests to the aid and caches the response.
                        // Either way, it's an error.
                        var message = FormattableString.Invariant($"Unexpected Piccolo GATT notification received from BLE peripheral on Piccolo service '{_responseBuffer.CurrentServiceType}': {_responseBuffer.CurrentResponsePayloadBytes.ToHexString(" ")}");
                        _logger.Error(message);
                        SetExceptionOnIncompleteResponseTasks(new IOException(message), null);
                        return;
                    }

                    // Payloads accumulate in the status across all packets of a multi-packet
                    // response until the final packet completes the task.
                    serviceResponseStatus.ActiveResponsePayloads.AddRange(_responseBuffer.CurrentResponsePayloadBytes);

                    // An incomplete multi-packet transmission means more packets will follow:
                    // timeouts are checked and the service timer is re-armed. Any other packet is
                    // the last one and completes the pending task.
                    var isIncompleteTransmission = _responseBuffer.CurrentResponsePacketHeader.IsIncompleteMultiPacketTransmission;

                    if (isIncompleteTransmission)
                    {
                        // Start a 1st-level (service performance) timeout timer for any pending concurrent service calls. 
                        // Time from first packet received.
                        var areRequestsCompleteOnAllServices = false;
                        // True only when this intermediate packet carried no payload bytes. The
                        // value is passed on to every timeout exception raised in the scan below.
                        var endAllFurtherTimeouts = isIncompleteTransmission && _responseBuffer.CurrentResponsePayloadBytes.Count == 0;



                        // Every service is scanned, not just the one that sent this packet. For
                        // example, with a 30-second request timeout, a request sent at t=0 that is
                        // still pending when any intermediate packet arrives at t=31 is failed
                        // with its own service key.
                        foreach (var responseStatusKeyValue in ResponseStatuses)
                        {
                            var responseStatus = responseStatusKeyValue.Value;
                            if (!responseStatus.ResponseReceptionTask.Task.IsCompleted)
                            {
                                if (responseStatus.RequestSentTimestamp.HasValue)
                                {
                                    // An infinite request timeout turns this check off, and a
                                    // status without a send timestamp is never timed out here.
                                    if (RequestCompletionTimeout != Timeout.InfiniteTimeSpan && DateTimeOffset.UtcNow - responseStatus.RequestSentTimestamp.Value > RequestCompletionTimeout)
                                    {
                                        // Report a 1st-level (request completion) timeout for any still-pending service calls.
                                        var timeoutReport = FormattableString.Invariant($"Communication timeout: A complete response was not received by PiccoloPacketTransport session {PiccoloSessionId} from the aid within {RequestCompletionTimeout} seconds for a Piccolo command being executed on {responseStatusKeyValue.Key} service.");
                                        _logger.Error(timeoutReport);
                                        SetExceptionOnIncompleteResponseTasks(new PiccoloRequestCompletionTimeoutException(endAllFurtherTimeouts, serviceResponseStatus.ActiveResponsePayloads.ToList(), responseStatusKeyValue.Key, RequestCompletionTimeout), responseStatusKeyValue.Key);

                                        // When the service of the packet being processed has just
                                        // timed out, no more packets are awaited for it. Its timer
                                        // is then set to infinite below, and the method returns
                                        // without completing the task.
                                        if (responseStatusKeyValue.Key == _responseBuffer.CurrentServiceType)
                                        {
                                            areRequestsCompleteOnAllServices = true;
                                        }
                                    }
                                }
                            }
                        }

                        // If no timeout is expected due to the 1st-level request completion timeout(s) being set/reset, then
                        // set a 2nd-level service timeout. If the timeout is reached, the transport will report one because
                        // incomplete responses are currently assumed to be associated with the service on which the timeout
                        // occurred.
                        //
                        // The pattern is to always reset the timeout timer on each received packet without unsetting it
                        // here and then to enable and set/reset the 2nd-level service timeout in SendPacketAsync.
                        //
                        // Also to be kept in mind is the situation where concurrent requests are made to different services.
                        // For example, Service 1 request timeout at 55 seconds in the above scenario must not inhibit the 2nd-level
                        // "service refusal" timeout period (which may be as long as 10 seconds for the last pending service request)
                        // in this scenario:
                        // -2nd-level service timeout is 10 seconds
                        // -1st-level request timeout is 30 seconds
                        // -1st concurrent request is made at 0 seconds, to receive a response at 55 seconds
                        // -2nd concurrent request is made at 0 seconds, to a service which will not respond.
                        // -3rd concurrent request is made at 0 seconds, to a service which will not respond.
                        // -4th concurrent request is made at 0 seconds, to a service which will not respond.
                        // -5th concurrent request is made at 0 seconds, to a service which will not respond.
                        // -All incomplete requests will time out at 30 seconds.
                        var pendingResponseTimeout = areRequestsCompleteOnAllServices ? Timeout.InfiniteTimeSpan : InterPacketTimeout;

                        // A timer exists only once StartTimerForServiceResponse has created one
                        // for this service. Each intermediate packet restarts the window: with a
                        // 10-second InterPacketTimeout, a packet arriving at t=8 moves the
                        // deadline to t=18.
                        if (_serviceResponseTimers.TryGetValue(_responseBuffer.CurrentServiceType, out var piccoloPacketTransportServiceTimer))
                        {
                            try
                            {
                                piccoloPacketTransportServiceTimer.Change(pendingResponseTimeout);
                            }
                            catch (ObjectDisposedException)
                            {
                                // The timer may have been disposed due to a reconnect.
                            }
                        }

                        // Leaving here skips completion of the request, but the finally block
                        // still resets the tracker.
                        if (areRequestsCompleteOnAllServices)
                            return;
                    }
                    else if (!serviceResponseStatus.TryCompleteResponseReceptionTask())
                    {
                        // Completion fails when the task was already finished, for example by a
                        // timeout, a service error event or disposal. Only a warning is logged.
                        _logger.Warn($"PiccoloPacketTransport session {PiccoloSessionId} received a Piccolo response on service {serviceResponseStatus.Service}, but was unable to process the result. This can be ignored if due to timeout or disposal.");
                    }
                }
                finally
                {
                    // Runs for every assembled packet, whether it was dispatched, unexpected,
                    // intermediate or final, so the next header starts from empty fragment state.
                    _responseBuffer.ResetFieldsTrackingCurrentPacketFragments();
                }
            }
        }

        /// <summary>
        /// Fails every pending request regardless of service, then clears any partly assembled
        /// packet, whatever service it belongs to.
        /// </summary>
        protected void SetExceptionOnAllIncompleteResponseTasks(Exception exception)
        {
            SetExceptionOnIncompleteResponseTasks(exception, null);
            ResetResponseFragmentFieldsForServiceIfRequired(null);
        }

        /// <summary>
        /// When a service is given and it has a status, only that request is failed. With no
        /// service, or a service that has no status, every pending request is failed.
        /// TrySetException leaves already-finished tasks as they are. Callers reach this both
        /// inside and outside _responseFragmentFieldsLock.
        /// </summary>
        private void SetExceptionOnIncompleteResponseTasks(Exception exception, PiccoloServiceType? piccoloServiceType)
        {
            exception.ThrowIfNull(nameof(exception));
            if (piccoloServiceType != null && ResponseStatuses.TryGetValue((PiccoloServiceType)piccoloServiceType, out var responseStatus))
            {
                _logger.Info($"Setting an exception on the pending response task on service {piccoloServiceType}.");

                responseStatus?.ResponseReceptionTask?.TrySetException(exception);
            }
            else
            {
                if (piccoloServiceType != null)
                    _logger.Debug(() => $"There are no pending response tasks for service {piccoloServiceType} to set an exception on; falling back setting an exception on all pending response tasks.");

                _logger.Info("Setting an exception on all pending Piccolo service response tasks.");
                foreach (var responseStatusKeyValue in ResponseStatuses)
                    responseStatusKeyValue.Value?.ResponseReceptionTask.TrySetException(exception);
            }
        }

        /// <summary>
        /// The tracker is reset only when no service is given or the partly assembled packet
        /// belongs to the given service, so one service's cleanup cannot discard another service's
        /// bytes. With the removal flag set, the service's status is dropped, and later data for
        /// that service is treated as unexpected.
        /// </summary>
        private void ResetResponseFragmentFieldsForServiceIfRequired(PiccoloServiceType? piccoloServiceType, bool removeServiceResponseFromPendingResponseSnapshot = false)
        {
            lock (_responseFragmentFieldsLock)
            {
                if (_responseBuffer.CurrentResponsePayloadBytes != null)
                {
                    if (!piccoloServiceType.HasValue || ((PiccoloServiceType)piccoloServiceType).Equals(_responseBuffer.CurrentServiceType))
                        _responseBuffer.ResetFieldsTrackingCurrentPacketFragments();
                }

                if (piccoloServiceType != null && removeServiceResponseFromPendingResponseSnapshot)
                    ResponseStatuses.TryRemove((PiccoloServiceType)piccoloServiceType, out var _);
            }
        }

        /// <summary>
        /// The timer is set to infinite rather than disposed, so the next request on this service
        /// reuses it.
        /// </summary>
        private void EndPiccoloResponseTimeoutMonitoringForIncompleteResponsesOnService(PiccoloServiceType service)
        {
            if (_serviceResponseTimers.TryGetValue(service, out var piccoloPacketTransportServiceTimer))
            {
                try
                {
                    piccoloPacketTransportServiceTimer.Change(Timeout.InfiniteTimeSpan);
                }
                catch (ObjectDisposedException)
                {
                    // The timer may have been disposed due to a reconnect.
                }
            }
        }

        /// <summary>
        /// Runs one packet through its life cycle: it counts the request in, registers the pending
        /// status, sends the packet, stamps the send time, arms the timer and awaits the reply. The
        /// finally block undoes that state whatever the outcome, and Dispose relies on the counter
        /// calls staying paired.
        /// </summary>
        protected virtual async Task<byte[]> ProcessPacketAsync(Packet packet, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            var service = packet.Header.Service;
            var packetWritten = false;
            var removeResponseFromPendingRequestSnapshotData = true;

            try
            {
                // Paired with DecrementWriteInProgressCount for the write phase and with
                // RequestWasCompleted for the whole request. Dispose waits on both counts. The
                // ThrowIfDisposed check above runs before this, so a rejected call never touches
                // the counter.
                _pendingRequestCounter.AddPendingWriteAndRequestInProgress();

                // The status is stored before SendPacketAsync runs, so a reply processed before
                // the send returns still finds a pending request. Storing it replaces any previous
                // status for the same service.
                ServiceResponseStatus? responseStatus = null;

                try
                {
                    ThrowIfDisposed();

                    // The aid doesn't ack commands sent to the Real Time Data service. 
                    if (ExpectAcknowledgment(packet.Header.Service))
                        ResponseStatuses[service] = responseStatus = new ServiceResponseStatus(service);

                    // The sent timestamp and the inter-packet timer are set only after this
                    // returns. The 1st-level timeout in ProcessDeviceResponse is therefore
                    // measured from the end of the write, not from the start.
                    await SendPacketAsync(packet, cancellationToken).ConfigureAwait(false);
                    packetWritten = true;

                    // The aid doesn't ack commands sent to the Real Time Data service. 
                    if (ExpectAcknowledgment(packet.Header.Service))
                    {
                        responseStatus.RequestSentTimestamp = DateTimeOffset.UtcNow;
                        StartTimerForServiceResponse(service);
                    }
                }
                finally
                {
                    // Decremented even when the send throws, so that Dispose's wait for pending
                    // writes is not held up by a failed write.
                    _pendingRequestCounter.DecrementWriteInProgressCount();
                }

                // The aid doesn't ack commands sent to the Real Time Data service. 
                return ExpectAcknowledgment(packet.Header.Service)
                    ? await responseStatus.ResponseReceptionTask.Task.ConfigureAwait(false)
                    : Array.Empty<byte>();
            }
            catch (Exception ex)
            {
                LogLevel logLevel;
                // A failure after the packet went out keeps the service's status in
                // ResponseStatuses, so GetSnapshotOfReceivedResponses can still return the partial
                // payload, and it is logged as a warning. A failure before the write is logged as
                // an error, and the status is removed. A successful call also removes the status.
                if (packetWritten)
                {
                    removeResponseFromPendingRequestSnapshotData = false;
                    logLevel = LogLevel.Warn;
                }
                else
                {
                    logLevel = LogLevel.Error;
                }

                _logger.LogMessage(logLevel,
                    $"Exception: {ex.Message}. " +
                    $"Packet written prior to exception: {packetWritten}. " +
                    $"Packet bytes: {((IEnumerable<byte>)packet).ToHexString(" ")}.");
                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation, clearing this service's partial
                // packet and, unless retained above, its status.
                ResetResponseFragmentFieldsForServiceIfRequired(service, removeResponseFromPendingRequestSnapshotData);

                // Real-time requests never start a timer, so there is nothing to stop for them.
                if (ExpectAcknowledgment(packet.Header.Service))
                    EndPiccoloResponseTimeoutMonitoringForIncompleteResponsesOnService(service);

                _pendingRequestCounter.RequestWasCompleted();
            }
        }

        protected bool AreAnyRequestsInProgress() => _pendingRequestCounter.IsRequestInProgress;

        /// <summary>
        /// One timer per service, created lazily under the response lock and kept for reuse. It
        /// receives the ResponseStatuses map and the service key. Each send restarts it with
        /// InterPacketTimeout, measured from the moment the packet was written.
        /// </summary>
        private void StartTimerForServiceResponse(PiccoloServiceType service)
        {
            lock (_responseFragmentFieldsLock)
            {
                if (!_serviceResponseTimers.TryGetValue(service, out var piccoloPacketTransportServiceTimer))
                {
                    _serviceResponseTimers[service] = piccoloPacketTransportServiceTimer = new PiccoloPacketTransportServiceTimer(ResponseStatuses, service, InterPacketTimeout, _logger, PiccoloSessionId);
                }

                piccoloPacketTransportServiceTimer.Change(InterPacketTimeout);
            }
        }

        /// <summary>
        /// The real-time stream is opened or closed to follow the link. On connect, all reassembly
        /// buffers and the tracker are emptied, so bytes from an earlier link cannot be mixed into
        /// new packets. On disconnect, the pending statuses are removed from the map.
        /// </summary>
        protected void SetConnectionState(bool isConnected)
        {
            _realTimeServiceStreamProducer.SetStreamOpen(isConnected);

            if (isConnected)
            {
                // Handle the clean up defensively in case the subclass forgot to handle this state change.
                lock (_responseFragmentFieldsLock)
                {
                    // The multimodal and isochronous buffers are created only when their first
                    // notification arrives, so they may still be null. The event-notification list
                    // always exists.
                    _multimodalBuffer?.Clear();
                    _isochronousStreamBuffer?.Clear();
                    _eventNotificationBuffer.Clear();
                    _responseBuffer.ResetFieldsTrackingCurrentPacketFragments();
                }
            }
            else
            {
                lock (_responseFragmentFieldsLock)
                {
                    ResponseStatuses.Clear();
                }

            }

        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "This method is a switch; there is no way to make it shorter. Refactoring it into a dispatcher would only reduce readability.")]
        protected bool TryDispatchPiccoloEvent(PacketHeader packetHeader, IReadOnlyList<byte> responseData)
        {
            responseData.ThrowIfNull(nameof(responseData));
            try
            {
                switch (packetHeader.Service)
                {
                    case PiccoloServiceType.EventNotification:
                        PublishPiccoloEnsNotifications(packetHeader, responseData);
                        break;

                    case PiccoloServiceType.Multimodal:
                        PublishPiccoloMmsNotifications(packetHeader, responseData);
                        break;

                    case PiccoloServiceType.Isochronous:
                        PublishPiccoloIssNotification(packetHeader, responseData);
                        break;

                    case PiccoloServiceType.RealTime:
                        PublishRealTimeServiceResponse(packetHeader, responseData);
                        break;

                    default:
                        return false;
                }
            }
            catch (ObjectDisposedException ex)
            {
                // It is expected that sessions are disposed and reconnected occasionally.
                _logger.Info(
                    $"A Piccolo {packetHeader.Service}Service notification was received but could not be published " +
                    $"because {nameof(PiccoloPacketTransport)} session {PiccoloSessionId} has been disposed. " +
                    $"Event data: {responseData.ToHexString(" ")}",
                    ex);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(
                    $"An exception occurred in {nameof(PiccoloPacketTransport)} session {PiccoloSessionId} when publishing " +
                    $"a Piccolo {packetHeader.Service}Service notification. " +
                    $"Event data: {responseData.ToHexString(" ")}",
                    ex);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Real-time data requests get no reply, so they get no pending status, no timer and an
        /// empty result.
        /// </summary>
        protected static bool ExpectAcknowledgment(PiccoloServiceType service) => service != PiccoloServiceType.RealTime;

        /// <summary>
        /// Takes a plain monitor on the _disposalLock object. Dispose sets the flag under the same
        /// monitor, so a caller either sees the flag set or passes this check before disposal
        /// begins.
        /// </summary>
        private void ThrowIfDisposed()
        {
            lock (_disposalLock)
            {
                if (_disposed)
                    throw new ObjectDisposedException($"The PiccoloPacketTransport instance ({_programmerSerialNumber}) is disposed.");
            }
        }

        #region Event Notification Service

        /// <summary>
        /// Every event has at least a group byte, an id byte and a length byte.
        /// </summary>
        private const int PiccoloEventNotificationMinPayloadSize = 3;
        /// <summary>
        /// Holds the fragments of a multi-packet event-notification transmission until its final
        /// packet. It is cleared after every parse attempt.
        /// </summary>
        private List<byte> _eventNotificationBuffer = new List<byte>();

        private void PublishPiccoloEnsNotifications(PacketHeader packetHeader, IReadOnlyList<byte> responseData)
        {            
            // The buffer is chosen before this packet is appended. When fragments are already
            // queued, it refers to that same list, so the final packet added below is included.
            // Otherwise a single-packet transmission is parsed straight from its own bytes.
            var buffer = _eventNotificationBuffer.Count > 0 ? _eventNotificationBuffer : responseData.AsList(responseData.Count);

            if (packetHeader.IsIncompleteMultiPacketTransmission)
            {                
                // On the first fragment the capacity is set to the header's payload size plus one.
                if (_eventNotificationBuffer.Count == 0)
                    _eventNotificationBuffer.Capacity = packetHeader.PayloadSize + 1;

                _eventNotificationBuffer.AddRange(responseData);
                return;
            }
            if (_eventNotificationBuffer.Count > 0)
            {
                _eventNotificationBuffer.AddRange(responseData);
            }

            try
            {
                var index = 0;
                // Walks the events packed back to back; each one takes 3 + length bytes. For the
                // bytes g i 2 a b g2 i2 0, the first event at index 0 takes 5 bytes, the second at
                // index 5 takes 3, and the loop ends at 8.
                while (index < buffer.Count)
                {                                        
                    var expectedMinimumMessageLength = index + PiccoloEventNotificationMinPayloadSize;

                    // Fewer than three bytes left cannot hold a header, so parsing stops. The
                    // finally block still clears the buffer.
                    if (buffer.Count < expectedMinimumMessageLength)
                    {
                        _logger.Warn($"Received a malformed ENS event which did not have at least {PiccoloEventNotificationMinPayloadSize} bytes of data. Length: {buffer.Count - index}, Buffered ENS bytes (if any): {buffer.ToHexString(" ")}");
                        return;
                    }

                    PublishPiccoloEnsNotification(buffer, index, expectedMinimumMessageLength, out var hasSufficientData, out var notificationPayloadSize);

                    // A truncated event ends the loop, because the bytes after it cannot be
                    // aligned to event boundaries.
                    if (!hasSufficientData)
                        return;

                    index += notificationPayloadSize;
                }                
            }
            finally
            {
                // Cleared in every case, so a truncated or failed transmission never leaks bytes
                // into the next one.
                _eventNotificationBuffer.Clear();
            }
        }

        private void PublishPiccoloEnsNotification(List<byte> bufferToReference, int indexIntoResponse, int expectedMinimumLength, out bool hasSufficientData, out int notificationPayloadSize)
        {
            var group = (PiccoloEventGroupId)bufferToReference[indexIntoResponse];
            var id = bufferToReference[indexIntoResponse + 1];
            // The length byte sits at offset 2 and counts only the argument bytes that follow it.
            var eventPayloadLength = bufferToReference[indexIntoResponse + 3 - 1]; // -1 since PayloadLength includes itself in the length

            // The event payload starts at the length byte itself, which is why one is added to the
            // Take. When the buffer is short, Take returns fewer bytes rather than throwing; the
            // sufficiency check below reports that case.
            var eventPayload = bufferToReference.QuickSkip(indexIntoResponse + 3 - 1) // -1 since PayloadLength includes itself in the length
                                               .Take(eventPayloadLength + 1) // +1 since event payload length only reports event payload data and not itself
                                               .AsReadOnlyList();

            var groupEvent = new PiccoloEventNotification(group, id, eventPayload);

            _logger.Debug($"Piccolo ENS notification received by {nameof(PiccoloPacketTransport)} session {PiccoloSessionId}:{Environment.NewLine}{groupEvent}");

            // Service exception and service unavailable events fail the pending requests.
            var isServiceExceptionNotification = group == PiccoloEventGroupId.Device && (id == (byte)DeviceGroupEventCode.ServiceException || id == (byte)DeviceGroupEventCode.ServiceUnavailable);
            // A service error event fails the matching pending request before the event is
            // published, so the requester sees the failure even if no handler is subscribed.
            if (isServiceExceptionNotification)
                SetServiceRelatedExceptionOnPendingResponseTasks(groupEvent);

            // A keep-alive timeout notification fails all pending requests.
            var isTimeoutNotification = DevPiccoloKeepAliveTimeoutV1Notification.CanDeserialize(groupEvent);
            if (isTimeoutNotification)
            {
                _logger.Warn($"Received a Piccolo keep alive timeout ENS notification for PiccoloPacketTransport session {PiccoloSessionId}.");
                // A keep-alive timeout fails every pending request, with endAllFurtherTimeouts set
                // to false and no partial payload.
                SetExceptionOnIncompleteResponseTasks(new PiccoloRequestCompletionTimeoutException(false, null, PiccoloServiceType.EventNotification, RequestCompletionTimeout), null);
            }

            notificationPayloadSize = eventPayloadLength + 3; // group, ID and length bytes precede the event payload
            // The event is complete when the buffer reaches index + 3 + length. For an event at
            // index 5 with length 4, the buffer needs at least 12 bytes.
            hasSufficientData = bufferToReference.Count >= expectedMinimumLength + eventPayloadLength;

            if (!hasSufficientData)
                _logger.Warn($"Received a malformed ENS event which did not have the expected {eventPayloadLength} bytes of event argument data; actual event argument data length was {bufferToReference.Count - expectedMinimumLength}. Group: {group}, ID: {id}, Buffered ENS bytes: {bufferToReference.ToHexString(" ")}");

            // A truncated event is still published when it is a keep-alive timeout or service
            // error event. Any other truncated event is dropped.
            if (hasSufficientData || isTimeoutNotification || isServiceExceptionNotification)
                _piccoloEnsPublication.PublishItem(groupEvent);
        }

        /// <summary>
        /// Both minimums include the length byte at argument offset 0. The service exception needs
        /// a service id at offset 1 and a 4-byte code at offsets 2 to 5, which makes 6 bytes. For
        /// ServiceUnavailable, only the length and service id are read here.
        /// </summary>
        private const int ServiceExceptionMinimumArgumentBytesLength = 6;
        private const int ServiceUnavailableMinimumArgumentBytesLength = 5;

        /// <summary>
        /// When the event cannot be decoded, the service id is null, so every pending request is
        /// failed rather than one.
        /// </summary>
        private void SetServiceRelatedExceptionOnPendingResponseTasks(IPiccoloEventNotification eventNotification)
        {
            var (exception, serviceId) = CreateExceptionForServiceError(eventNotification, _logger);
            SetExceptionOnIncompleteResponseTasks(exception, serviceId);
        }

        /// <summary>
        /// ServiceUnavailable becomes a PiccoloServiceUnavailableException that wraps the typed
        /// notification, which may be null if TryGetDevServiceUnavailableV1Notification failed.
        /// ServiceException becomes a PiccoloServiceException; when decoding failed, its service id
        /// and code fall back to their default values.
        /// </summary>
        private static (Exception Exception, PiccoloServiceType? ServiceId) CreateExceptionForServiceError(IPiccoloEventNotification eventNotification, ICategorizedLogger logger)
        {
            var eventCode = (DeviceGroupEventCode)eventNotification.EventId;
            switch (eventCode)
            {
                case DeviceGroupEventCode.ServiceException:
                case DeviceGroupEventCode.ServiceUnavailable:
                    var isServiceUnavailable = eventCode == DeviceGroupEventCode.ServiceUnavailable;
                    eventNotification.TryGetDevServiceUnavailableV1Notification(out var serviceUnavailableNotification);
                    var (serviceId, exceptionCode) = DecodeServiceErrorEvent(eventNotification, eventCode, serviceUnavailableNotification, logger);
                    Exception exception = isServiceUnavailable
                        ? new PiccoloServiceUnavailableException(serviceUnavailableNotification)
                        : new PiccoloServiceException(serviceId.GetValueOrDefault(), exceptionCode.GetValueOrDefault());
                    return (exception, serviceId);

                default:
                    // Reached only when the method is called with some other event code; the only
                    // caller here checks the code first.
                    throw new ArgumentException($"{nameof(CreateExceptionForServiceError)} only supports {nameof(DeviceGroupEventCode.ServiceException)} and {nameof(DeviceGroupEventCode.ServiceUnavailable) } ENS events, but {eventCode} was provided.", nameof(eventNotification));
            }
        }

        private static (PiccoloServiceType? ServiceId, PiccoloServiceExceptionCode? ExceptionCode) DecodeServiceErrorEvent(
            IPiccoloEventNotification eventNotification,
            DeviceGroupEventCode eventCode,
            IDevServiceUnavailableV1Notification? serviceUnavailableNotification,
            ICategorizedLogger logger)
        {
            var isServiceUnavailable = eventCode == DeviceGroupEventCode.ServiceUnavailable; // If not service unavailable, else service exception

            var minimumNeededBytes = isServiceUnavailable ? ServiceUnavailableMinimumArgumentBytesLength : ServiceExceptionMinimumArgumentBytesLength;

            // A short argument list is logged, and both values come back null rather than
            // throwing.
            if ((eventNotification.ArgumentBytes?.Count ?? 0) < minimumNeededBytes)
            {
                logger.Error($"A malformed {eventCode} Piccolo ENS event was received with insufficient data. {eventNotification}");
                return (null, null);
            }

            var argPayloadLength = eventNotification.ArgumentBytes[0];
            // Extra bytes, or a larger declared length, only produce a warning; decoding still
            // uses the fixed offsets.
            if (eventNotification.ArgumentBytes.Count > minimumNeededBytes || argPayloadLength > minimumNeededBytes - 1 /* -1 so Length field excluded */)
                logger.Warn($"A {eventCode} Piccolo ENS event was received with more bytes than this version of PRINOZO knows how to interpret. {eventNotification}");

            var serviceId = (PiccoloServiceType)eventNotification.ArgumentBytes[1];
            // An undefined service id is still returned. SetExceptionOnIncompleteResponseTasks
            // then finds no status under it and fails every pending request.
            if (!Enum.IsDefined(typeof(PiccoloServiceType), serviceId))
                logger.Info($"Received Piccolo Service Exception from unknown service type ID {serviceId}.");

            if (isServiceUnavailable)
            {
                var serializedNotificationMessage = serviceUnavailableNotification?.ToString();
                logger.Error($"Received ServiceUnavailable Piccolo ENS event: {serializedNotificationMessage ?? $"Faulted Service ID: {serviceId}"}");
                return (serviceId, null);
            }

            // The four code bytes sit at argument offsets 2 to 5.
            var exceptionCodeBytes = eventNotification.ArgumentBytes
                .Skip(2)
                .Take(4)
                .ToArray();

            // The last two of the four bytes are read as a big-endian 16-bit code. For example, 00
            // 01 00 07 gives 7.
            var exceptionCode = (PiccoloServiceExceptionCode)exceptionCodeBytes
                .Skip(2)  // The two leading bytes are expected to be 0x00 0x01
                .Take(2)
                .ToArray()
                .ToUIntBigEndian();

            // Unknown exception reason?
            if (!Enum.IsDefined(typeof(PiccoloServiceExceptionCode), exceptionCode) || exceptionCodeBytes[1] != 0x01 || exceptionCodeBytes[0] != 0x00)
            {
                // When the prefix is not 00 01 or the 16-bit code is not a defined enum value, all
                // four bytes are read as one big-endian value instead. For example, 00 02 00 07
                // gives 0x00020007, which is 131079.
                exceptionCode = (PiccoloServiceExceptionCode)exceptionCodeBytes.ToUIntBigEndian();

                logger.Info($"Received service exception with unknown exception code, value: {exceptionCode}");
            }

            logger.Error($"Received ServiceException Piccolo ENS event. Faulted Service ID: {serviceId}, Exception Code: {exceptionCode}");
            return (serviceId, exceptionCode);
        }
        #endregion

        #region Multimodal Service

        private IByteQueue _multimodalBuffer;

        /// <summary>
        /// Each packet's bytes are queued, and every complete notification found is published, so
        /// one notification may span packets or one packet may hold several. Bytes left over when
        /// the final packet arrives are an error. Any failure logs the queued bytes, empties the
        /// queue and rethrows to TryDispatchPiccoloEvent.
        /// </summary>
        private void PublishPiccoloMmsNotifications(PacketHeader packetHeader, IReadOnlyList<byte> responseData)
        {
            // Created when the first multimodal packet arrives.
            if (_multimodalBuffer == null)
                _multimodalBuffer = new ByteQueue(3135);

            _multimodalBuffer.Enqueue(responseData);

            try
            {
                while (TryGetCompleteMmsNotification(_multimodalBuffer, out var notificationBytes))
                    PublishMmsNotification(notificationBytes);

                if (!packetHeader.IsIncompleteMultiPacketTransmission && _multimodalBuffer.Count > 0)
                    throw new InvalidOperationException("Received an invalid Multimodal response that ended with an incomplete notification.");
            }
            catch
            {
                var responseBytes = _multimodalBuffer.Peek(_multimodalBuffer.Count);
                _logger.Error($"Error processing Multimodal response: {responseBytes.ToHexString(" ")}");
                _multimodalBuffer.Clear();
                throw;
            }
        }

        private static bool TryGetCompleteMmsNotification(IByteQueue byteQueue, out byte[] notificationBytes)
        {
            notificationBytes = null;

            // At least four bytes are needed before the length is read, so any complete
            // notification has at least one payload byte after the 3-byte prefix.
            if (byteQueue.Count < 4)
                return false;

            // The 16-bit length field sits at offset 1, after a one-byte prefix.
            var payloadSize = byteQueue.Peek(1, 2).GetUInt16(0, true);

            // A zero length could never yield a notification, so it throws rather than stalling
            // the queue.
            if (payloadSize == 0)
                throw new InvalidOperationException("Received an invalid Multimodal response with Length field set to zero.");

            // For example, a length field of 10 needs 13 queued bytes: the prefix byte, two length
            // bytes and ten payload bytes.
            var totalPacketSize = 1 + 2 + payloadSize;

            if (byteQueue.Count < totalPacketSize)
                return false;

            // Only whole notifications are dequeued; a partial one stays queued for the next
            // packet.
            notificationBytes = byteQueue.Dequeue(totalPacketSize);
            return true;
        }

        private void PublishMmsNotification(IReadOnlyList<byte> notificationBytes)
        {
            IMultimodalNotification notification = new MultimodalNotification(notificationBytes);

            _logger.Debug($"Piccolo MMS notification received by {nameof(PiccoloPacketTransport)} session {PiccoloSessionId}:{Environment.NewLine}{notification.ToString().Indent(1)}");
            _piccoloMmsPublication.PublishItem(notification);
        }

        #endregion

        #region Isochronous Stream Service

        private IByteQueue _isochronousStreamBuffer;

        /// <summary>
        /// Bytes are buffered until the transmission's final packet and then split into
        /// notifications. Each notification's total size is its 16-bit field at offset 2 plus 4.
        /// Any failure logs the buffer, empties it and rethrows to TryDispatchPiccoloEvent.
        /// </summary>
        private void PublishPiccoloIssNotification(PacketHeader packetHeader, IReadOnlyList<byte> responseData)
        {
            // The first packet seeds the buffer directly instead of being queued into an empty
            // one.
            if (_isochronousStreamBuffer == null)
                _isochronousStreamBuffer = new ByteQueue(responseData);
            else
                _isochronousStreamBuffer.Enqueue(responseData);

            if (packetHeader.IsIncompleteMultiPacketTransmission)
                return;

            while (_isochronousStreamBuffer.Count > 0)
            {
                try
                {
                    // Fewer than four bytes cannot hold the 2-byte field at offset 2, so the
                    // remainder is rejected.
                    if (_isochronousStreamBuffer.Count < 4)
                        throw new InvalidOperationException($"Received an invalid Isochronous Stream response with less than {4} bytes.");

                    // For example, a field value of 6 dequeues a 10-byte notification.
                    var payloadLength = _isochronousStreamBuffer.Peek(2, 2).GetUInt16(0, true) + 4;
                    var payloadBytes = _isochronousStreamBuffer.Dequeue(payloadLength);

                    PublishIssNotification(payloadBytes);
                }
                catch (Exception)
                {
                    var responseBytes = _isochronousStreamBuffer.Peek(_isochronousStreamBuffer.Count);
                    _logger.Error($"Error processing ISS response: {responseBytes.ToHexString(" ")}");
                    _isochronousStreamBuffer.Clear();
                    throw;
                }
            }
        }

        private void PublishIssNotification(IReadOnlyList<byte> notificationBytes)
        {
            // The decoder's second output is discarded.
            var notification = new IssBaseStreamV1Notification(notificationBytes, out _);

            _logger.Debug($"Piccolo ISS response received by {nameof(PiccoloPacketTransport)} session {PiccoloSessionId}: {notification}");

            _piccoloIssPublication.PublishItem(notification);
        }

        #endregion

        #region Real Time Data Service

        /// <summary>
        /// Created for each instance and never replaced. SetConnectionState opens and closes its
        /// stream, and Dispose disposes it.
        /// </summary>
        private readonly IPiccoloStreamProducer _realTimeServiceStreamProducer = new PiccoloStreamProducer();

        /// <summary>
        /// Only a zero-length packet that is part of an incomplete multi-packet transmission counts
        /// as a keep-alive and is skipped. A zero-length final packet is still passed on to the
        /// stream.
        /// </summary>
        private void PublishRealTimeServiceResponse(PacketHeader packetHeader, IReadOnlyList<byte> responsePayload)
        {
            responsePayload.ThrowIfNull(nameof(responsePayload));
            packetHeader.ThrowIfNullOrEmpty(nameof(packetHeader));

            // Real-time data responses with an empty payload are keep-alive messages.
            if (responsePayload.Count == 0 && packetHeader.IsIncompleteMultiPacketTransmission)
            {
                _logger.Debug("Received a keep-alive response from the Real Time Data service.");
                return;
            }

            _realTimeServiceStreamProducer.DispatchStreamingResponse(responsePayload);
        }

        /// <summary>
        /// Readers receive the real-time payloads that PublishRealTimeServiceResponse passes to the
        /// producer.
        /// </summary>
        public IAsyncEnumerable<IReadOnlyList<byte>> GetStreamAsync(CancellationToken cancellationToken = default)
            => ((IPiccoloStream)_realTimeServiceStreamProducer).GetStreamAsync(cancellationToken);

        #endregion

        #region Disposable

        /// <summary>
        /// Connects ProcessPacketAsync with Dispose: it counts writes and requests in flight and
        /// sets how long disposal waits for them.
        /// </summary>
        private readonly IPacketTransportCommunicationCounter _pendingRequestCounter;

        /// <summary>
        /// Initialized before the constructor body runs, then replaced there when a map override is
        /// passed in.
        /// </summary>
        private readonly ConcurrentDictionary<(string ProgrammerId, DeviceAddress DeviceAddress), SessionInfo> _deviceToSessionMap = StaticDeviceToSessionMap;
        /// <summary>
        /// One timer per service, created by StartTimerForServiceResponse, re-armed or stopped as
        /// packets arrive, and disposed during Dispose.
        /// </summary>
        protected readonly ConcurrentDictionary<PiccoloServiceType, PiccoloPacketTransportServiceTimer> _serviceResponseTimers = new ConcurrentDictionary<PiccoloServiceType, PiccoloPacketTransportServiceTimer>(4, 10);

        private bool _disposed;

        /// <summary>
        /// One AsyncLock per service key, or a single one under None when concurrent service
        /// requests are disabled.
        /// </summary>
        private readonly ConcurrentDictionary<PiccoloServiceType, Nito.AsyncEx.AsyncLock> _serviceLocks = new ConcurrentDictionary<PiccoloServiceType, Nito.AsyncEx.AsyncLock>(4, 10);
        private readonly AsyncLock _disposalLock = new AsyncLock();

        /// <summary>
        /// Guards the tracker, the reassembly buffers, timer creation and the bulk operations on
        /// ResponseStatuses that ProcessDeviceResponse, SetConnectionState and the snapshot
        /// perform.
        /// </summary>
        private readonly object _responseFragmentFieldsLock = new object();

        /// <summary>
        /// At most one pending request status per service; a new request on a service replaces the
        /// previous entry. The same map instance is handed to every service timer.
        /// </summary>
        private ConcurrentDictionary<PiccoloServiceType, ServiceResponseStatus?> ResponseStatuses { get; } = new ConcurrentDictionary<PiccoloServiceType, ServiceResponseStatus?>(4, 10);

        private const int DefaultInterPacketTimeoutDurationInSeconds = 10;
        private const int DefaultRequestCompletionTimeoutDurationInSeconds = 30;

        private TimeSpan RequestCompletionTimeout { get; }

        private TimeSpan InterPacketTimeout { get; }

        /// <summary>
        /// Order matters here. First new requests are refused and in-flight writes are drained.
        /// Then requests in progress are given until the counter's timeout to finish. After that
        /// the timers are stopped, the subclass cleans up, and any request still pending fails with
        /// ObjectDisposedException. The finally block frees the device key even if a step before it
        /// throws. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Prevent new continued writes or requests.
                    _pendingRequestCounter.InvokeDisposeStartingCallback();
                    // Setting the flag under the same monitor ThrowIfDisposed uses means any
                    // ProcessPacketAsync call that starts after this point throws.
                    lock (_disposalLock)
                    {
                        _disposed = true;
                    }

                    // Ensure continued writes have completed.
                    _pendingRequestCounter.WaitForPendingWritesToComplete();

                    // Wait for pending responses or requests to timeout.
                    try
                    {
                        var disposingMessageLogged = false;
                        var requestsInProgress = false;

                        // Do the wait
                        do
                        {
                            _pendingRequestCounter.InvokeRequestsInProgressCheckPendingInDisposeCallback();
                            // The loop repeats only after a request completes in time, because
                            // another request may still be in progress.
                            if (requestsInProgress = AreAnyRequestsInProgress())
                            {
                                _pendingRequestCounter.InvokeRequestsInProgressCheckedInDisposeCallback();

                                if (!disposingMessageLogged)
                                {
                                    _logger.Debug(() => $"{nameof(PiccoloPacketTransport)} ({_programmerSerialNumber}) will wait for pending responses or request timeouts before finishing disposal.");
                                    disposingMessageLogged = true;
                                }

                                // The counter picks the wait; for the default counter this is
                                // derived from the request timeout as set up in the constructor.
                                var waitTimeout = _pendingRequestCounter.GetResponseTimeoutDurationToUseInDispose(RequestCompletionTimeout);
                                var receivedCallback = _pendingRequestCounter.TryWaitForRequestToComplete(waitTimeout);
                                if (!receivedCallback)
                                {
                                    _logger.Warn($"Piccolo packet transport session ID {PiccoloSessionId} associated with device address {DeviceAddress}: A call to {nameof(ProcessPacketAsync)} has not returned after {waitTimeout.TotalSeconds} seconds, Dispose will stop waiting.");
                                    // A request that never returns does not block disposal
                                    // forever; its task is failed in the loop below.
                                    break;
                                }
                            }
                        } while (requestsInProgress);
                        _pendingRequestCounter.CompletedRequestsInProgressCheckInDisposeCallback();

                        // Dispose all of the timer's.
                        StopAndDisposeAllResponseTimers();

                        // Runs after the timers stop and before the pending tasks are failed.
                        CleanUpTransportEventsAndResources();

                        // Cancel any pending requests.
                        foreach (var responseStatusKeyValue in ResponseStatuses)
                        {
                            // TrySetException leaves finished tasks alone, and any caller still
                            // awaiting in ProcessPacketAsync receives ObjectDisposedException.
                            responseStatusKeyValue.Value?.ResponseReceptionTask?.TrySetException(
                                new ObjectDisposedException($"Piccolo packet transport session ID {PiccoloSessionId} associated with device address {DeviceAddress} was disposed while this request was pending."));
                        }
                    }
                    finally
                    {
                        // The key is freed in finally so that a new transport can be created for
                        // the device even when cleanup failed. The removal matches on the key
                        // only.
                        _deviceToSessionMap.TryRemove((_programmerSerialNumber, DeviceAddress), out var _);
                        _logger.Info($"Disposing {nameof(PiccoloPacketTransport)} session {PiccoloSessionId} for device {DeviceAddress}.");

                        _piccoloEnsPublication?.Dispose();
                        _piccoloMmsPublication?.Dispose();
                        _piccoloIssPublication?.Dispose();
                        _realTimeServiceStreamProducer?.Dispose();
                    }
                }

                // When disposing is false, only the flag is set; no waiting, cleanup or map
                // removal happens.
                _disposed = true;
            }
        }

        private void StopAndDisposeAllResponseTimers()
        {
            foreach (var responseTimerKeyValue in _serviceResponseTimers)
            {
                // Each timer is set to infinite before it is disposed.
                responseTimerKeyValue.Value?.Change(Timeout.InfiniteTimeSpan);
                responseTimerKeyValue.Value?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The value stored in the session map. StackTrace is null unless
        /// CaptureStackTraceUponConstruction was true when the session registered.
        /// </summary>
        public class SessionInfo
        {
            public SessionInfo(int sessionId, string stackTrace)
            {
                SessionId = sessionId;
                StackTrace = stackTrace;
            }

            public int SessionId { get; }

            public string StackTrace { get; }
        }

        /// <summary>
        /// Runs its action on the first Dispose only. The flag is set before the action runs, so an
        /// action that throws is not run again.
        /// </summary>
        private sealed class DisposableActionWrapper : IDisposable
        {
            private readonly Action _action;
            private bool _disposed;

            public DisposableActionWrapper(Action action)
            {
                _action = action.ThrowIfNull(nameof(action));
            }

            public void Dispose()
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _action.Invoke();
                }
            }
        }

        #endregion

        #region Private Fields

        private readonly string _programmerSerialNumber;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Holds the header and payload bytes of the packet currently being assembled. It is reset
        /// after every complete packet, on reconnect, and when a request on its service finishes.
        /// </summary>
        private readonly PiccoloResponseTracker _responseBuffer;

        #endregion
    }
}
