/*
 * Queries the module's connections by sending the system GetConnections command and collecting
 * Connection-class status events with code 0. The first byte of the immediate response is taken as
 * the return code. Each event is parsed into a ConnectionStatusEvent with status 0.
 * ReadConnectionStatusesAsync hands this command and a count-based completion condition to the
 * agent, then returns the immediate code together with the gathered events.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using System.Threading.Tasks;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using System.Threading;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public class GetConnectionStatusCommand : AsynchronousCommand<ConnectionStatusEvent>, IGetConnectionsStatusCommand
    {
        private readonly IBluegigaCommandTransactionAgent _commandAgent;

        public GetConnectionStatusCommand(IBluegigaCommandTransactionAgent commandAgent)
            : base(CommandClassId.System, (byte)SystemCommand.GetConnections, true, new HashSet<(CommandClassId commandClass, byte eventCommandCode)> { (commandClass: CommandClassId.Connection, eventCommandCode: 0) })
        {
            _commandAgent = commandAgent.ThrowIfNull(nameof(commandAgent));
        }

        /// <summary>
        /// The cancellation token is forwarded to the agent.
        /// </summary>
        public async Task<(int returnCode, IReadOnlyCollection<ConnectionStatusEvent> connectionsStatuses)> ReadConnectionStatusesAsync(CancellationToken cancellationToken = default)
        {
            // Awaits the whole transaction, both the immediate reply and the events, without
            // resuming on the caller's context.
            var asynchronousCommandTransaction = await _commandAgent.ExecuteAsynchronousCommandWithCompletionConditionAsync(this, new CountBasedAsynchronousTransactionCompletionCondition<ConnectionStatusEvent>(this), cancellationToken).ConfigureAwait(false);
            return (asynchronousCommandTransaction.ImmediateReturnCode, (IReadOnlyCollection<ConnectionStatusEvent>)asynchronousCommandTransaction.EventResponses);
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            requestSucceeded = true;
            resultPayloadIfAny = default;
            // Only the first payload byte is read, which gives a value from 0 to 255.
            return response.Payload[0];
        }

        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out ConnectionStatusEvent response, out int? finalStatusCode)
        {
            finalStatusCode = 0;
            response = new ConnectionStatusEvent(eventMessage.Payload);
            return true;
        }

        #region SKETCHY
        /// <summary>
        /// An explicit implementation that forwards the interface call to the inherited method of
        /// the same name.
        /// </summary>
        bool IAsynchronousCommand<ConnectionStatusEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out ConnectionStatusEvent parsedResponse, out int? finalStatusCode) =>
            TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
        #endregion SKETCHY
    }
}
