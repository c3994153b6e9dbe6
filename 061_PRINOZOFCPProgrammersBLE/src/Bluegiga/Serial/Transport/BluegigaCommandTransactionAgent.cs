/*
 * Runs command transactions over a Bluegiga message API. A request is sent, its immediate reply is
 * parsed by the command, and a failure status becomes an exception. For asynchronous procedures, a
 * local handler is subscribed before sending and collects the command's events until a final
 * status code or a caller-supplied completion condition ends the transaction. A manual reset event
 * holds that handler back until the immediate reply is stored, so the result can include the
 * immediate return code. The handler is unsubscribed on every exit. The public methods differ only
 * in whether a completion condition is passed and whether events are awaited.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using Nito.AsyncEx;
using System.Collections.Concurrent;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    public class BluegigaCommandTransactionAgent : IBluegigaCommandTransactionAgent
    {
        private readonly ICategorizedLogger _logger;
        private readonly IBluegigaMessageApi _messageApi;

        public BluegigaCommandTransactionAgent(
            IBluegigaMessageApi messageApi,
            ICategorizedLogger logger)
        {
            _messageApi = messageApi.ThrowIfNull(nameof(messageApi));
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <summary>
        /// Subscriptions go straight to the message API's event, so these handlers see the same
        /// messages as any running transaction, independent of it.
        /// </summary>
        public event EventHandler<BluegigaMessage> EventReceived
        {
            add => _messageApi.EventReceived += value;
            remove => _messageApi.EventReceived -= value;
        }

        /// <summary>
        /// Executes an asynchronous command and returns the resulting transaction.
        /// </summary>
        public Task<IAsynchronousProcedureTransaction<TEvent>> ExecuteAsynchronousCommandAsync<TEvent>(
            IAsynchronousCommand<TEvent> command,
            CancellationToken cancellationToken = default,
            TimeSpan? timeout = null)
            where TEvent : IBluegigaEventResponse
        {
            // With no completion condition, the transaction ends only when the command's parser
            // reports a final status code, or on timeout or cancellation.
            return ExecuteAsynchronousCommandSequenceInternalAsync(command, null, cancellationToken, timeout);
        }

        public Task<IAsynchronousProcedureTransaction<TEvent>> ExecuteAsynchronousCommandWithCompletionConditionAsync<TEvent>(
            IAsynchronousCommand<TEvent> command,
            IStateAwareAsynchronousTransactionCompletionCondition completionCondition,
            CancellationToken cancellationToken = default,
            TimeSpan? timeout = null)
            where TEvent : IBluegigaEventResponse
        {
            return ExecuteAsynchronousCommandSequenceInternalAsync(command, completionCondition, cancellationToken, timeout);
        }

        public async Task<IImmediateResponseCommandTransaction> ExecuteSynchronousCommandAsync(IBluegigaRequestWithImmediateResponse command, CancellationToken cancellationToken = default)
        {
            // Only the parsed transaction is returned; the raw reply message is dropped, and a
            // failure status still throws BluegigaImmediateRequestErrorException.
            return (await ExecuteImmediateRequestResponseTransactionAsync(command, cancellationToken).ConfigureAwait(false)).responseTransaction;
        }

        /// <summary>
        /// Executes an asynchronous command and collects the events returned from it. Since this is 
        /// handling a procedure which can have multiple events returned, this function provides 
        /// some flexibility for how the transaction will terminate while it is executing.
        /// </summary>
        private async Task<IAsynchronousProcedureTransaction<TEvent>> ExecuteAsynchronousCommandSequenceInternalAsync<TEvent>(
            IAsynchronousCommand<TEvent> command,
            IStateAwareAsynchronousTransactionCompletionCondition completionCondition = null,
            CancellationToken cancellationToken = default,
            TimeSpan? timeout = null)
            where TEvent : IBluegigaEventResponse
        {
            // The queue lets the event handler enqueue while the immediate reply and final result
            // are handled elsewhere; the reset event stays unset until that immediate reply is
            // stored.
            var requestSentEvent = new AsyncManualResetEvent();
            var eventQueue = new ConcurrentQueue<TEvent>();
            (BluegigaMessage commandResponse, IImmediateResponseCommandTransaction responseTransaction) immediateCommandResponse = default;

            // Create a task completion source to be completed when the transaction is over.
            var transactionTask = new TaskCompletionSource<AsynchronousProcedureTransaction<TEvent>>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Messages the command does not recognise are ignored, and the handler returns without
            // touching the transaction.
            void WhenEventReceived(object sender, BluegigaMessage eventResponse)
            {
                try
                {
                    var eventHeader = eventResponse.Header;

                    // Try to parse the event response, and on success, enqueue it on the event response queue.
                    if (command.TryParseEventResponseOrGetFinalStatusCode(eventResponse, out var castResponse, out var finalStatusCode))
                    {
                        // Wait until the immediate response has been received before handling events.
                        requestSentEvent.Wait();

                        // add the events to the queue
                        if (!(castResponse is null))
                        {
                            eventQueue.Enqueue(castResponse);
                        }

                        // if one is returned or the state completion has been met in the output event 
                        if ((finalStatusCode.HasValue) ||
                            ((completionCondition?.CheckIsTransactionCompleteOnEventReceived(
                                eventResponse,
                                out finalStatusCode)
                             ).GetValueOrDefault()))
                        {
                            // TrySetResult makes events that arrive after completion harmless. If
                            // the completion condition reports completion without supplying a
                            // code, reading finalStatusCode.Value throws
                            // InvalidOperationException, which is caught below.
                            try
                            {
                                _ = transactionTask.TrySetResult(
                                        new AsynchronousProcedureTransaction<TEvent>
                                        {
                                            EventResponses = eventQueue.ToList(),
                                            ImmediateReturnCode = immediateCommandResponse.responseTransaction.ImmediateReturnCode,
                                            OptionalImmediateResponsePayload = immediateCommandResponse.responseTransaction.OptionalImmediateResponsePayload,
                                            FinalReturnCode = finalStatusCode.Value
                                        });
                            }
                            catch (InvalidOperationException ioe)
                            {
                                _logger.Error($"Caught invalid operation exception {ioe.Message} in BluegigaCommandTransactionAgent, a command implementation's variable assignments probably need to be fixed. Alert a developer.", ioe);
                                // Rethrowing hands the error to the outer catch, which faults the
                                // transaction task, so the caller sees the error rather than a
                                // timeout.
                                throw;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while parsing or completing faults the awaited task; if the task
                    // has already finished, TrySetException has no effect.
                    _logger.Error($"Setting exception {e.Message} on transaction result task for request {command}", e);
                    _ = transactionTask.TrySetException(e);
                }
            }

            // Subscribing before the request is sent ensures events that follow the immediate
            // reply closely are not missed; they wait on the reset event until the reply is
            // stored.
            _messageApi.EventReceived += WhenEventReceived;

            try
            {
                // When using this function, use the ConfigureAwait(false), because the transactions within
                // the event handlers done with this function may cause recursion.
                immediateCommandResponse = await ExecuteImmediateRequestResponseTransactionAsync(
                    command,
                    cancellationToken).ConfigureAwait(false);

                // Set the requestSent event, to start the event handling
                requestSentEvent.Set();

                // A null condition skips this check, because null is not equal to false. When the
                // condition says no events are needed, the result returns at once with no events
                // and the final code copied from the immediate one; for example, immediate code 0
                // gives final code 0.
                if (completionCondition?.InitializeCompletionConditionCheckFromResponse(immediateCommandResponse.commandResponse) == false)
                {
                    // Don't need the cancellation tokens since these are all done.
                    return new AsynchronousProcedureTransaction<TEvent>
                    {
                        EventResponses = Array.Empty<TEvent>(),
                        ImmediateReturnCode = immediateCommandResponse.responseTransaction.ImmediateReturnCode,
                        OptionalImmediateResponsePayload = immediateCommandResponse.responseTransaction.OptionalImmediateResponsePayload,
                        FinalReturnCode = immediateCommandResponse.responseTransaction.ImmediateReturnCode,
                    };
                }

                // The timeout defaults to 6 seconds when none is given.
                return await transactionTask.Task.WithTimeout(cancellationToken, timeout ?? TimeSpan.FromSeconds(6.0)).ConfigureAwait(false);
            }
            finally
            {
                // Removing the handler in finally also covers the case where the immediate request
                // threw. Setting the event again releases any handler blocked waiting, since in
                // that case it was never set above.
                _messageApi.EventReceived -= WhenEventReceived;
                // just in case, say all done to unblock anything remaining.
                requestSentEvent.Set();
            }
        }

        /// <summary>
        /// The asynchronous path never passes a timeout here, so the message API receives null as
        /// the duration to wait for the reply.
        /// </summary>
        private async Task<(BluegigaMessage commandResponse, IImmediateResponseCommandTransaction responseTransaction)> ExecuteImmediateRequestResponseTransactionAsync(
            IBluegigaRequestWithImmediateResponse command,
            CancellationToken cancellationToken = default,
            TimeSpan? timeout = null)
        {
            var transactionResponse = await _messageApi.SendMessageAndGetResponseAsync(
                command.Request,
                command.ExpectsResponse,
                durationToWaitForResponse: timeout,
                cancellationToken: cancellationToken).ConfigureAwait(false);

            // Whether the reply counts as success is decided entirely by the command's own parser,
            // which also supplies the status code and any extra payload.
            var returnStatus = command.ParseImmediateResponseReturnValues(transactionResponse, out var success, out var extraData);

            if (!success)
            {
                _logger.Error($"Received status code {returnStatus} in response to class: {command.CommandClass}, command: {command.CommandClass.GetCommandIdAsEnumeration(command.CommandCode)}.");
                // The status code is kept on the exception as ErrorCode so callers can act on the
                // device's specific code.
                throw new BluegigaImmediateRequestErrorException($"Received status code {returnStatus} in response to class: {command.CommandClass}, command: {command.CommandClass.GetCommandIdAsEnumeration(command.CommandCode)}.", returnStatus);
            }

            // The raw reply is returned alongside the parsed transaction so a completion condition
            // can be initialised from it.
            return (transactionResponse,
                (new ImmediateResponseCommandTransaction
                {
                    ImmediateReturnCode = returnStatus,
                    OptionalImmediateResponsePayload = extraData,
                }));
        }
    }
}
