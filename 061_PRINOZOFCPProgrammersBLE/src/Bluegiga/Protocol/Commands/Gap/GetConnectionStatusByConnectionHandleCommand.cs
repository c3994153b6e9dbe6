/*
 * Asks the module for the status of one connection by sending its handle as a one-byte payload,
 * then waits for a Connection-class event with code 0. The immediate response is not inspected.
 * Each matching event is parsed into a connection status and finishes with status 0.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public class GetConnectionStatusByConnectionHandleCommand : AsynchronousCommand<ConnectionStatusEvent>
    {
        private readonly IBluegigaCommandTransactionAgent _commandAgent;

        public GetConnectionStatusByConnectionHandleCommand(IBluegigaCommandTransactionAgent commandAgent, int connectionHandle)
            : base(CommandClassId.Connection, (byte)ConnectionCommand.GetStatus, true, new HashSet<(CommandClassId commandClass, byte eventCommandCode)> { (commandClass: CommandClassId.Connection, eventCommandCode: 0) }, new IWriteToBuffer[] { new ByteRequestPayload(new byte[] { (byte)connectionHandle }) })
        {
            this._commandAgent = commandAgent.ThrowIfNull(nameof(commandAgent));
            // Values outside 0 to 255 throw, so a handle such as 256, already cast to 0 above,
            // never yields a command.
            connectionHandle.ThrowIfOutOfBounds(nameof(connectionHandle), byte.MinValue, byte.MaxValue);
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            requestSucceeded = true;
            resultPayloadIfAny = default;
            return 0;
        }

        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out ConnectionStatusEvent response, out int? finalStatusCode)
        {
            finalStatusCode = 0;
            response = new ConnectionStatusEvent(eventMessage.Payload);
            return true;
        }
    }
}
