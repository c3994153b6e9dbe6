/*
 * Runs a GATT client command whose work ends with a procedure-complete event, then returns that
 * event together with the agent's transaction result. ExecuteGattProcedureCommandAsync attaches a
 * local handler to the transaction agent's EventReceived before the command is sent. It awaits the
 * agent's transaction, then awaits the first procedure-complete event carrying this command's
 * connection handle, and it detaches the handler whatever the outcome.
 * CheckForGattProcedureCompleteEvent does that matching, and the derived commands also call it
 * when they parse their own asynchronous events.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.Common.Extensions.System;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// TAKES INTO ACCOUNT "PROCEDURE COMPLETE" MESSAGE AND GIVES THAT TO THE CALLER VIA A TASKCOMPLETIONSOURCE
    /// </summary>
    public abstract class AsynchronousGattProcedureCommand<TEvent> : AsynchronousCommandWithConnectionHandle<TEvent>, IAsynchronousGattProcedureCommand<TEvent> where TEvent : IBluegigaEventResponse
    {
        /// <summary>
        /// Used both to send this command and to watch the events the agent raises; the constructor
        /// rejects null through ThrowIfNull.
        /// </summary>
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;

        protected AsynchronousGattProcedureCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, CommandClassId commandClass, byte commandCode, bool expectsResponse, IReadOnlyCollection<(CommandClassId, byte)>? asyncEventResponseFilterSet, params IWriteToBuffer[] payload) : base(connectionHandle, commandClass, commandCode, expectsResponse, asyncEventResponseFilterSet, payload)
        {
            _transactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
        }

        public async Task<IAsynchronousGattProcedureTransaction<TEvent>> ExecuteGattProcedureCommandAsync()
        {
            // RunContinuationsAsynchronously keeps the code after the await below from running
            // inline on whatever thread raises EventReceived. TrySetResult makes any later
            // matching event a no-op instead of an exception.
            TaskCompletionSource<GattProcedureCompleteEvent> completeEvent = new TaskCompletionSource<GattProcedureCompleteEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            void ListenFor(object? sender, BluegigaMessage eventMessage)
            {
                if (CheckForGattProcedureCompleteEvent(eventMessage, out GattProcedureCompleteEvent procedureComplete))
                {
                    completeEvent.TrySetResult(procedureComplete);
                }
            }

            // Subscribing before the command is sent means a completion event that arrives while
            // the transaction is still being awaited is already captured in completeEvent.
            _transactionAgent.EventReceived += ListenFor;

            try
            {
                IAsynchronousProcedureTransaction<TEvent> transactionResult = await _transactionAgent.ExecuteAsynchronousCommandAsync(this).ConfigureAwait(false);

                // If the event arrived during the transaction, this task has already completed;
                // otherwise the wait is bounded by WithTimeout with five seconds.
                GattProcedureCompleteEvent result = await completeEvent.Task.WithTimeout(TimeSpan.FromSeconds(5)).ConfigureAwait(false);

                return new AsynchronousGattProcedureTransaction<TEvent>(procedureCompleteEvent: result, transactionResult);
            }
            finally
            {
                // Runs on success, on failure and on timeout, so the handler never stays attached
                // to the agent after this call.
                _transactionAgent.EventReceived -= ListenFor;
            }
        }

        /// <summary>
        /// Returns true only for a GattClient procedure-complete message whose connection handle
        /// equals this command's. Such events for other connections are parsed and then rejected,
        /// which leaves completeEvent at its default.
        /// </summary>
        protected bool CheckForGattProcedureCompleteEvent(in BluegigaMessage eventResponse, out GattProcedureCompleteEvent completeEvent)
        {
            completeEvent = default;

            (var commandClass, var commandCode) = eventResponse.GetCommandClassAndCode();

            if(commandCode == (int)GattClientEvent.ProcedureComplete && commandClass == CommandClassId.GattClient)
            {
                GattProcedureCompleteEvent event2 = new GattProcedureCompleteEvent(eventResponse);
                
                if(event2.ConnectionHandle == this.ConnectionHandle)
                {
                    completeEvent = event2;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited method of the same
        /// name.
        /// </summary>
        bool IAsynchronousCommand<TEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out TEvent? parsedResponse, out int? finalStatusCode)
        {
            return TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
        }
    }
}
