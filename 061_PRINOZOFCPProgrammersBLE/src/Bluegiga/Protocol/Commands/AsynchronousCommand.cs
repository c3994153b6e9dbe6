using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    /// <summary>
    ///     An abstract implementation of IAsynchronousCommand which allows an arbitrary list of expected asynchronous event
    ///     responses
    /// </summary>
    /// <typeparam name="TEvent"></typeparam>
    public abstract class AsynchronousCommand<TEvent> : CommandWithImmediateResponse,
        IAsynchronousCommand<TEvent>,
        ITreatsDisconnectAsError
        where TEvent : IBluegigaEventResponse
    {
        /// <summary>
        ///     The class/command ids for the disconnect event
        /// </summary>
        private static readonly (CommandClassId CommandClass, byte CommandCode) DisconnectEventFilter =
            (CommandClassId.Connection, (byte) ConnectionEvent.Disconnected);

        /// <summary>
        ///     The subset of asynchronous events which this command expects to use to indicate completion of the asynchronous
        ///     operation
        /// </summary>
        private readonly IReadOnlyCollection<(CommandClassId CommandClass, byte CommandCode)>
            _asyncEventResponseFilterSet;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="commandClass"></param>
        /// <param name="commandCode"></param>
        /// <param name="expectsResponse"></param>
        /// <param name="asyncEventResponseFilterSet"></param>
        /// <param name="payload"></param>
        protected AsynchronousCommand(CommandClassId commandClass, byte commandCode, bool expectsResponse,
            IReadOnlyCollection<(CommandClassId CommandClass, byte CommandCode)> asyncEventResponseFilterSet,
            params IWriteToBuffer[] payload) : base(commandClass, commandCode, expectsResponse, payload)
        {
            // The filter set must be non-empty. With an empty set every event would fail the
            // membership test below and the operation could never complete, so this throws at
            // construction instead.
            _asyncEventResponseFilterSet = asyncEventResponseFilterSet.ThrowIfNullOrEmpty(nameof(asyncEventResponseFilterSet));
        }

        /// <inheritdoc />
        public virtual bool TreatsDisconnectAsTransactionError => false;

        /// <inheritdoc />
        public bool TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out TEvent parsedResponse,
            out int? finalStatusCode)
        {
            // Out values must be assigned before any early return. The defaults mean "no response,
            // no final status" for an event that is ignored.
            parsedResponse = default;
            finalStatusCode = default;

            // Only subclasses that override this flag look at disconnects here. In the base class
            // it is false, so a disconnect event just falls through to the filter test.
            if (TreatsDisconnectAsTransactionError)
            {
                var (commandClass, commandCode) = eventMessage.GetCommandClassAndCode();

                // If it's a disconnected event and we treat disconnects as immediate errors then check to see if the disconnect
                // applies to this transaction. This is executed here in this fashion because it needs to be done before the filter
                // below is executed, because we want to know not only that the filter fails but that it fails because of a disconnect
                if (commandClass == DisconnectEventFilter.CommandClass && commandCode == DisconnectEventFilter.CommandCode)
                {
                    // The disconnect must be parsed before the filter check. A disconnect is
                    // usually not in the filter set, so it would otherwise be dropped silently
                    // instead of reaching the handler.
                    var disconnectEvent = new DisconnectedEvent(eventMessage);

                    // If the device disconnected then the asynchronous operation will be terminated
                    FirstChanceDisconnectHandler(disconnectEvent);
                }
            }

            // check for inapplicable asynchronous event ids, even though the device thinks this is the right set which can happen with
            // intermediate event filters like user attribute and indication confirms
            if (!_asyncEventResponseFilterSet.Contains((eventMessage.Header.CommandClass,
                eventMessage.Header.CommandCode)))
            {
                //this is not an asynchronous event which we are looking for
                return false;
            }

            //let the derived class try to parse the event into a response or get the final status code, if not move on to the next event
            if (!ParseAsyncEventMessagesForOperationUpdatesOrCompletion(eventMessage, out parsedResponse,
                out finalStatusCode))
            {
                // The derived class judged the event not applicable. Whatever it wrote to the out
                // values is returned, but the false result tells the caller to ignore them.
                return false;
            }

            //otherwise the derived implementation decided that this event is applicable and either updated the response object with the parsed result or filled in the
            //final status code as well as the response if it was previously unspecified
            return true;
        }

        /// <summary>
        ///     Called when the disconnect event is processed. This first chance handler gives an opportunity to treat
        ///     disconnect as an error, by potentially throwing an exception inside the event processing callback chain
        ///     which will immediately terminate the event handler thread on the main message receipt handler thread
        ///     Most events should probably just silently ignore the disconnects as they arrive but for transactions where
        ///     the device is the listening end of a scanning/advertising, security, connection establishment etc operation
        ///     being conducted asynchronously there may be cases where the transaction's completion event will never arrive
        ///     and a disabled or unexpected reset event will only result in a disconnect event. A command implementation which
        ///     wants to treat that as a transaction error should do so here.
        /// </summary>
        /// <param name="disconnectedEvent"></param>
        protected virtual void FirstChanceDisconnectHandler(in DisconnectedEvent disconnectedEvent)
        {
        }

        /// <summary>
        ///     Called internally by this interface method - implementers should override this method instead of the interface
        ///     method
        /// </summary>
        /// <param name="eventMessage"></param>
        /// <returns></returns>
        protected abstract bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage,
            out TEvent response, out int? finalStatusCode);

        /// <inheritdoc />
        bool IAsynchronousCommand<TEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage,
            out TEvent parsedResponse, out int? finalStatusCode) =>
            TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
    }
}
