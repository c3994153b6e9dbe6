using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    ///     Command to tell the bluegiga device to send back all of the bond attribute slots for each existing bond
    ///     (index,id,attributes etc)
    /// </summary>
    internal class ReadAllBondSlotAttributesCommand :
        AsynchronousCommand<BondStatusEvent>, IReadAllBondSlotAttributesCommand
    {
        /// <summary>
        ///     An agent for executing the command
        /// </summary>
        private readonly IBluegigaCommandTransactionAgent _commandAgent;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="commandAgent"></param>
        public ReadAllBondSlotAttributesCommand(IBluegigaCommandTransactionAgent commandAgent) : base(
            CommandClassId.SecurityManager, 0x05, true,
            new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.SecurityManager, (byte) SecurityManagerEvent.BondStatus)
            }
        )
        {
            // The filter set contains only the bond-status event (one per stored bond), so only
            // that event can complete or feed this transaction.
            _commandAgent = commandAgent.ThrowIfNull();
        }

        /// <summary>
        ///     Execute the read bond slot attributes request and return the resulting sequence or attributes
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IReadOnlyCollection<BondStatusEvent>> ReadBondStatusesAsync(
            CancellationToken cancellationToken = default) =>
            (await _commandAgent
                .ExecuteAsynchronousCommandWithCompletionConditionAsync(this,
                    new
                        CountBasedAsynchronousTransactionCompletionCondition<BondStatusEvent>(
                            this), //wait until the bond status event is received before returning to the caller, this normally happens immediately
                    cancellationToken
                ).ConfigureAwait(false)).EventResponses;

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            requestSucceeded = true;
            resultPayloadIfAny = default;
            // Payload byte 0 is returned as the status, but requestSucceeded stays true whatever
            // its value.
            return response.Payload[0];
        }

        /// <inheritdoc />
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage,
            out BondStatusEvent response, out int? finalStatusCode)
        {
            // Every event that passes the filter is accepted with status 0 and parsed as a
            // BondStatusEvent.
            finalStatusCode = 0;
            response = new BondStatusEvent(eventMessage);
            return true;
        }
    }
}
