using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation;

public class LamarrRealTimeDataStreamReader: IRealTimeDataStreamReader
{
    private readonly IAudioStatusChangedEventManager _audioStatusChangedEventManager;
    /// <summary>
    /// All 64 bits are set. Shifting this left produces a mask of the top bits.
    /// </summary>
    private const ulong ULongMax = 18446744073709551615L;
    private const byte LongBitLength = 64;
    private const int InputSignalAnalysisiGroupId = 0x47;
    private readonly IPiccoloStream _piccoloRealTimeServiceStream;
    private readonly IElementDefinitionStorage _elementDefinitionStorage;
    private readonly ILogicalParameterGroup _inputAnalysisGroup;
    private readonly IAudStopRealTimeDataV1Command _stopRealTimeAudioCommand;
    private readonly IAudStartRealTimeDataV1Command _startRealTimeAudioCommand;
    private readonly IRtsRequestDataV1Command _requestRealTimeServiceDataCommand;
    private readonly ICategorizedLogger _logger;
    private readonly IReadOnlyCollection<ParameterIdentifier> _realTimeGroupParametersAndElements;
    private readonly IDeviceConnection _deviceConnection;
    private bool _streamingStarted;
    private bool _subscribedToAudioStreamingEvents;
    private int _activeStreamConsumersCount;
    private bool _disposed;

    private readonly CancellationTokenSource _endStreamEnumerationOnDisposalTokenSource = new();

    private static readonly TimeSpan DelayBeforeSendingStartStreamingData = TimeSpan.FromMilliseconds(350);
    private static readonly TimeSpan DelayBetweenSendingStartStreamingCommandAndRequestingData = TimeSpan.FromMilliseconds(100);

    private readonly AsyncLock _streamStatusLock = new();

    /// <summary>
    /// This is static, so it applies to every reader in the process. 0 disables thinning.
    /// </summary>
    public static int ThrottleResponsesBySkippingItemsPerResponse { get; set; } = 0;

    /// <summary>
    /// Initializes a new <see cref="LamarrRealTimeDataStreamReader" />.
    /// </summary>
    /// <param name="realTimeContext">Context that contains the Input Analysis Parameter Group and all Parameters in that group.</param>
    /// <param name="logger">Logger.</param>
    public LamarrRealTimeDataStreamReader(
        IAudStartRealTimeDataV1Command startRealTimeAudioCommand,
        IAudStopRealTimeDataV1Command stopRealTimeAudioCommand,
        IRtsRequestDataV1Command requestRealTimeServiceDataCommand,
        IAudioStatusChangedEventManager audioStatusChangedEventManager,
        IPiccoloStream piccoloRealTimeServiceStream,
        IElementDefinitionStorage elementDefinitionStorage,
        ILogicalParameterContext realTimeContext,
        ICategorizedLogger logger,
        IDeviceConnection deviceConnection)
    {
        _ = realTimeContext.ThrowIfNull(nameof(realTimeContext));
        _logger = logger.ThrowIfNull(nameof(logger));
        _deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
        _startRealTimeAudioCommand = startRealTimeAudioCommand.ThrowIfNull(nameof(startRealTimeAudioCommand));
        _stopRealTimeAudioCommand = stopRealTimeAudioCommand.ThrowIfNull(nameof(stopRealTimeAudioCommand));
        _requestRealTimeServiceDataCommand = requestRealTimeServiceDataCommand.ThrowIfNull(nameof(requestRealTimeServiceDataCommand));
        _audioStatusChangedEventManager = audioStatusChangedEventManager.ThrowIfNull(nameof(audioStatusChangedEventManager));
        _piccoloRealTimeServiceStream = piccoloRealTimeServiceStream.ThrowIfNull(nameof(piccoloRealTimeServiceStream));
        _elementDefinitionStorage = elementDefinitionStorage.ThrowIfNull(nameof(elementDefinitionStorage));

        _inputAnalysisGroup = realTimeContext.Groups[InputSignalAnalysisiGroupId];

        // Parameters are ordered by Index because the payload is decoded in sequence with no field
        // tags. This order must match the device's bit packing, or every value after the first
        // mismatch is read from the wrong bits.
        _realTimeGroupParametersAndElements = _inputAnalysisGroup.Parameters.Values.OrderBy(logicalParameter => logicalParameter.Index)
            .Select(parameter => new ParameterIdentifier(realTimeContext.Name, parameter.Name))
            .ToList();
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<DigitalInstrumentValues> GetRealTimeDataStreamAsync
        (
// ReSharper disable once GenericEnumeratorNotDisposed Disposed by generated foreach loop
        [EnumeratorCancellation] CancellationToken cancellationToken = default
    )
    {
        // This delay runs before the lock is taken, so concurrent callers each wait without
        // blocking one another.
        await Task.Delay(DelayBeforeSendingStartStreamingData).ConfigureAwait(false);

        using (await _streamStatusLock.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            await StartRealTimeDataStreamIfRequiredAsync(cancellationToken).ConfigureAwait(false);
            //We must increment the consumer count within the synchronization lock or we risk shutting down the
            //Real Time Data service if two enumerations start and finish at the same time.
            _activeStreamConsumersCount++;
        }

        // The linked token ends the enumeration either when the caller cancels or when this reader
        // is disposed.
        using var streamEnumerationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_endStreamEnumerationOnDisposalTokenSource.Token, cancellationToken);
        var activeResponseRepliesSinceProcessing = 0;
        // The handle decrements the consumer count when enumeration ends for any reason:
        // completion, yield break, cancellation or an exception. It is created only after the
        // count was incremented, so the two stay balanced.
        await using var disposable = new RealTimeDataStreamConsumerDisposableHandle(DecrementConsumerCountAndStopStreamingIfNeededAsync).ConfigureAwait(false);
        await foreach (var realTimeDataEvent in _piccoloRealTimeServiceStream.GetStreamAsync(streamEnumerationTokenSource.Token).ConfigureAwait(false))
        {
            // An empty payload is treated as the end of the stream rather than a reading with no
            // values.
            if (realTimeDataEvent.Count == 0)
            {
                _logger.Debug(() => $"Received zero byte payload from Real Time service, streaming is ending.");
                yield break;
            }

            //We can't disable the Audio status changed event, but it is generated at a much slower rate that this data so
            // effectively we are filtering those events out, unless we somehow receive no Real Time data payloads on a
            // specific call and that case we want to report that with a no-items-available indicator (i.e. null) anyway.
            if (ThrottleResponsesBySkippingItemsPerResponse > 0)
            {
                activeResponseRepliesSinceProcessing++;
                // With a throttle of N, the first N responses are dropped and the next one is
                // decoded, so one response in N+1 is yielded. The counter belongs to this
                // enumeration only, so each reader thins its own responses.
                if (activeResponseRepliesSinceProcessing <= ThrottleResponsesBySkippingItemsPerResponse)
                {
                    //We intentionally don't return an indication of 0/null items because we want the consumer to wait
                    //until we actually have real time data payloads.  Generally, we are not worried about the negative
                    //consequences of returning null items because what is really does is allow us not to throw out
                    //data if our consumers are unable to process it quickly enough, but the downside is losing a small
                    //amount of data.
                    continue;
                }
                activeResponseRepliesSinceProcessing = 0;
            }

            var allParamValues = new DigitalInstrumentValues(_realTimeGroupParametersAndElements.Count);
            var payloadByteBytes = realTimeDataEvent.ToArray();
            var payloadByteIdx = 0;
            var bitOffsetWithinPayloadByte = 0;

            foreach (var realTimeParam in _realTimeGroupParametersAndElements)
            {
                var elementDefinition = _elementDefinitionStorage.GetDefinitionFor(realTimeParam);

                if (elementDefinition is IMultiElementDefinition multiElementDefinition)
                {
                    var multiElementUnparsedValueList = new List<object>(multiElementDefinition.Definitions.Count);

                    foreach(var singleElementDefinition in multiElementDefinition.Definitions)
                    {
                        var (objVal, payloadByteIdxMulti, bitOffsetMulti) = GetElementValueFromBuffer(payloadByteBytes, payloadByteIdx, bitOffsetWithinPayloadByte, singleElementDefinition);

                        payloadByteIdx = payloadByteIdxMulti;
                        bitOffsetWithinPayloadByte = bitOffsetMulti;

                        multiElementUnparsedValueList.Add(objVal);
                    }

                    allParamValues[realTimeParam] = multiElementDefinition.DecodeElementValues(multiElementUnparsedValueList);
                }
                else
                {
                    var (objVal, payloadByteIdxSingle, bitOffsetSingle) = GetElementValueFromBuffer(payloadByteBytes, payloadByteIdx, bitOffsetWithinPayloadByte, elementDefinition);

                    payloadByteIdx = payloadByteIdxSingle;
                    bitOffsetWithinPayloadByte = bitOffsetSingle;

                    allParamValues[realTimeParam] = objVal;
                }
            }

            yield return allParamValues;
        }
    }

    private async Task DecrementConsumerCountAndStopStreamingIfNeededAsync()
    {
        using (await _streamStatusLock.LockAsync().ConfigureAwait(false))
        {
            // Streaming stops only when the last active consumer leaves. The decrement and the
            // check share one lock with the start path, so a reader starting at the same moment
            // cannot find streaming stopped underneath it.
            if (--_activeStreamConsumersCount == 0)
            {
                await EndRealTimeDataStreamIfRequiredAsync().ConfigureAwait(false);
            }
        }
    }

    private async Task StartRealTimeDataStreamIfRequiredAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException("The LamarrRealTimeDataStreamReader instance is disposed.");
        }

        if (!_subscribedToAudioStreamingEvents)
        {
            _subscribedToAudioStreamingEvents = true;
            _audioStatusChangedEventManager.StatusChangedReceived += AudioStatusEventReceived;
            _logger.Debug(() => $"Subscribing to Audio subsystem status changed events");
            // The flag and the handler are set before SubscribeAsync is awaited. If the await
            // throws, the stop path still detaches the handler.
            await _audioStatusChangedEventManager.SubscribeAsync().ConfigureAwait(false);
        }

        if (!_streamingStarted)
        {
            // Cancellation is checked only before the start command is sent. Once it is sent, the
            // start sequence runs to completion.
            cancellationToken.ThrowIfCancellationRequested();
            _logger.Debug(() => $"Sending RealTime service and Audio subservice commands to start streaming Real Time data.");
            await _startRealTimeAudioCommand.StartRealTimeDataAsync().ConfigureAwait(false);
            _streamingStarted = true;
            // The device needs time between the start command and the first data request.
            // _streamingStarted is set before the wait, so a failure in RequestDataAsync still
            // leaves streaming marked as started, and the stop path will run later.
            await Task.Delay(DelayBetweenSendingStartStreamingCommandAndRequestingData).ConfigureAwait(false);
            await _requestRealTimeServiceDataCommand.RequestDataAsync().ConfigureAwait(false);
        }
    }

    private async Task EndRealTimeDataStreamIfRequiredAsync()
    {
        if (_streamingStarted)
        {
            _logger.Debug(() => $"Sending Audio subservice command to stop streaming Real Time data.");

            await _stopRealTimeAudioCommand.StopRealTimeDataAsync().ConfigureAwait(false);
            _streamingStarted = false;
        }

        // Runs even when streaming was never started, so a subscription made before a failed start
        // is still released.
        await UnsubscribeFromAudioStreamingEventsAsync(true).ConfigureAwait(false);
    }

    private async Task UnsubscribeFromAudioStreamingEventsAsync(bool deviceConnected)
    {
        if (_subscribedToAudioStreamingEvents)
        {
            _audioStatusChangedEventManager.StatusChangedReceived -= AudioStatusEventReceived;
            // The unsubscribe command is sent only when the device is reachable. The local handler
            // is always detached.
            if (deviceConnected)
            {
                _logger.Debug(() => $"Unsubscribing to Audio subsystem status changed events");
                try
                {
                    await _audioStatusChangedEventManager.UnsubscribeAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Info($"Exception occurred when unsubscribing from AudioStatusChanged", ex);
                }
            }
            _subscribedToAudioStreamingEvents = false;
        }
    }

    private (object unprocessedValue, int offsetIdx, int bitOffsetWithinByte) GetElementValueFromBuffer(byte[] buffer, int offset, int bitOffsetWithinByte, IElementDefinition definition)
    {
        // determine the most significant part of the element
        var box64 = NonCompressedLogicalParameterCodec.GetRightAlignedUnsignedLong(buffer, offset, AddressRange.GetByteCount(bitOffsetWithinByte + definition.BitCount));
        // construct mask starting from the MSB to hide anything too far to the right
        var topBits = ULongMax << (LongBitLength - definition.BitCount);
        // dig out the element, and reposition to the MSB
        var bits = (box64 & (topBits >> bitOffsetWithinByte));
        // realign result so the element is just in it's correct location
        var niceBytes = NonCompressedLogicalParameterCodec.GetBigEndianBytes(bits >> (LongBitLength - definition.BitCount - bitOffsetWithinByte), LongBitLength / 8);

        // cut off any MSB bytes not part of the element
        var bytes = new byte[definition.SizeInBytes];
        // Copies only the low SizeInBytes bytes of the 8-byte big-endian value. For example, a
        // 12-bit element with SizeInBytes 2 takes bytes 6 and 7, so the leading zero bytes are
        // dropped.
        Buffer.BlockCopy(niceBytes, LongBitLength / 8 - definition.SizeInBytes, bytes, 0, definition.SizeInBytes);

        // walk offset to the next element with proper byte alignment
        offset += (bitOffsetWithinByte + definition.BitCount) / 8;
        // Carries the cursor on to the next element. For example, a bit offset of 5 plus a 12-bit
        // element gives 17 bits, which advances offset by 2 bytes and leaves a bit offset of 1.
        // Elements are packed with no padding between them, so the order of the parameter list
        // decides where each one is read.
        bitOffsetWithinByte = (bitOffsetWithinByte + definition.BitCount) % 8;

        return (definition.DecodeValueAsObject(bytes, LogOutOfRangeElement), offset, bitOffsetWithinByte);
    }

    private void LogOutOfRangeElement(IElementDefinition sender, OutOfRangeOperation operation, object value, object minValue, object maxValue)
    {
        _logger.Debug(() =>
                      {
                          var key = sender.DefinitionKey;
                          var sb = new StringBuilder();
                          sb.AppendLine(
                              $"Real Time data element value out of range, Element Index: {key.ElementIndex}, Parameter Index: {key.ParameterIndex}, Group Index: {key.GroupIndex}, Context Index: {key.ContextIndex}");
                          sb.AppendLine($"Out of range operation: {operation}, value: {value}, min: {minValue}, max: {maxValue}");

                          return sb.ToString();
                      });
    }

    /// <summary>
    /// Triggers when the FCP Audio Status is updated
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="audioStatus">Audio status data</param>
    private void AudioStatusEventReceived(object sender, IAudStatusChangedV1Notification audioStatus)
    {
        _logger.Debug(() => $"Received Audio status changed event: {audioStatus}");

        if (!audioStatus.RealTimeDataInProgress)
        {
            using (_streamStatusLock.Lock())
            {
                // The device reports that streaming has stopped, for example on its own, so the
                // next reader sends the start commands again instead of assuming the stream is
                // live. This handler uses the synchronous lock because event handlers cannot
                // await.
                _streamingStarted = false;
            }
        }
    }

    /// <summary>
    /// Tear down operations, e.g. ending the Real Time data reporting service.
    /// </summary>
    /// <param name="disposing">true if disposing, false if finalizing.</param>
    protected virtual void Dispose(bool disposing)
    {
        // The synchronous lock makes disposal wait for any start or stop in progress. The
        // _disposed check makes repeated calls do nothing.
        using (_streamStatusLock.Lock())
        {
            if (!_disposed)
            {
                // Cancelling first ends every active enumeration, so no reader is left waiting on
                // the stream after disposal.
                _endStreamEnumerationOnDisposalTokenSource.Cancel();
                _endStreamEnumerationOnDisposalTokenSource.Dispose();
                _disposed = true;
                try
                {
                    var deviceConnected = false;
                    try
                    {
                        deviceConnected = _deviceConnection?.IsConnected() == true;
                    }
                    catch (ObjectDisposedException)
                    {
                        //IsConnected throws if the device connection object has been disposed of, and our dispose should be fast
                        //for user experience, skip ending the streaming gracefully and just go straight to shutoff.  This can
                        //happen because we may be created after the connection and they may get disposed out of order.
                    }

                    // Unsubscribing happens before stopping. Because of that, the unsubscribe that
                    // EndRealTimeDataStreamIfRequiredAsync runs afterwards finds nothing left to
                    // do.
                    UnsubscribeFromAudioStreamingEventsAsync(deviceConnected).AwaitSynchronously();
                    if (deviceConnected)
                    {
                        // The stop command is sent only if the device still reports that it is
                        // connected. Otherwise the device cannot be told anything, and only local
                        // state is reset.
                        EndRealTimeDataStreamIfRequiredAsync().AwaitSynchronously();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Caught unhandled exception attempting to dispose the LamarrRealTimeDataStreamReader: " + ex.Message, ex);
                    //Don't do anything with the exception, user or program has disconnected the device.  Being disposed should always be fast and resilient if other
                    //objects are disposed or disconnected first.
                }
                // This is reset even when the stop command failed or was skipped, so the reader
                // never reports that streaming is still running after disposal.
                _streamingStarted = false;
            }
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(true);
    }
}
