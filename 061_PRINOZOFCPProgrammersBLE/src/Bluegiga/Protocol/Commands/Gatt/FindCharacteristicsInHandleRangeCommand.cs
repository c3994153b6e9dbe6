/*
 * Builds the GATT client find-information command, which reports attribute handles and their types
 * within a handle range, and interprets its events. The constructor range-checks the connection
 * and handle values inside a private payload object. It hands the base class a filter set holding
 * the procedure's two event codes. ParseAsyncEventMessagesForOperationUpdatesOrCompletion yields
 * each find-information-found event for this connection as a response. It packs the matching
 * procedure-complete event into one final status code.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Discovers all the attribute handles and their types in a given range.
    /// Must complete with gatt_procedure_complete.
    /// Asynchronous events: attclient_find_information_found
    /// </summary>
    public class FindCharacteristicsInHandleRangeCommand : AsynchronousGattProcedureCommand<AttClientFindInformationFoundEvent>, IFindCharacteristicsInHandleRangeCommand
    {
        /// <summary>
        /// With the defaults, the whole range 0x0001 to 0xFFFF is searched. Out-of-range arguments
        /// throw from the payload constructor before anything is sent.
        /// </summary>
        public FindCharacteristicsInHandleRangeCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, int startHandle = 0x1, int endHandle = 0xFFFF) : base(transactionAgent, connectionHandle, CommandClassId.GattClient, (int)GattClientCommand.FindInformation, true, GattClientEvents, new FindByTypeValueArguments(connectionHandle, startHandle, endHandle))
        {

        }

        /// <summary>
        /// Asynchronous event filter given to the base class: find-information-found and
        /// procedure-complete, both in the GattClient class.
        /// </summary>
        private static readonly HashSet<(CommandClassId, byte)> GattClientEvents
            = new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.GattClient, (byte)GattClientEvent.FindInformationFound),
                (CommandClassId.GattClient, (byte)GattClientEvent.ProcedureComplete),
            };

        /// <summary>
        /// Returns true with finalStatusCode when this connection's procedure ends, and true with
        /// response for this connection's find-information-found events. Otherwise it returns
        /// false.
        /// </summary>
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out AttClientFindInformationFoundEvent? response, out int? finalStatusCode)
        {
            response = null;
            finalStatusCode = null;
            
            // just take the atthandlevalue and return the procedure complete event value
            if (CheckForGattProcedureCompleteEvent(eventMessage, out GattProcedureCompleteEvent procedureCompleteResult))
            {
                // ripe out our "atthandlevalue" from the procedure complete event
                finalStatusCode = (procedureCompleteResult.ResultCode << 16) + procedureCompleteResult.AttHandleAtProcedureEnd;
                // Example of the packing above: ResultCode 0 and handle 0x00FF give 0x000000FF, so
                // an upper part of zero means result code 0.
                return true;
            }

            var (commandClass, responseCode) = eventMessage.GetCommandClassAndCode();

            // the gatt_procedure_complete for this command has already been handled on the preceding line 
            if(commandClass == CommandClassId.GattClient && responseCode == (int)GattClientEvent.ProcedureComplete)
            {
                // A procedure-complete event for another connection is ignored here, not misread
                // as a find-information-found event.
                return false;
            }

            // Any other message is read as find-information-found, the only other code in the
            // filter set.
            response = new AttClientFindInformationFoundEvent(eventMessage);

            if (response.ConnectionHandle == this.ConnectionHandle)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited method of the same
        /// name.
        /// </summary>
        bool IAsynchronousCommand<AttClientFindInformationFoundEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out AttClientFindInformationFoundEvent? parsedResponse, out int? finalStatusCode)
        {
            return TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
        }

        /// <summary>
        /// Fixed 5-byte payload: the connection handle in 1 byte, then the start and end handles in
        /// 2 bytes each. It carries no type or value.
        /// </summary>
        private class FindByTypeValueArguments : IWriteToBuffer, IHasDataLength
        {
            public FindByTypeValueArguments(int connectionHandle, int startHandle, int endHandle)
            {
                // The connection handle must fit one byte (0 to 255); the handles must lie in 1 to
                // 65535, so the ushort casts can't wrap.
                ConnectionHandle = connectionHandle.ThrowIfOutOfBounds(nameof(connectionHandle), ushort.MinValue, byte.MaxValue);
                StartHandle = (ushort)startHandle.ThrowIfOutOfBounds(nameof(startHandle), 1, ushort.MaxValue);
                EndHandle = (ushort)endHandle.ThrowIfOutOfBounds(nameof(endHandle), 1, ushort.MaxValue);
            }

            public int ConnectionHandle { get; }
            public ushort StartHandle { get; }
            public ushort EndHandle { get; }

            public int DataLength => 1 + 2 + 2;


            public void WriteToBuffer(in Span<byte> buffer)
            {
                // Each write returns the span after the bytes it wrote, placing the three fields
                // at offsets 0, 1 and 3.
                var remainingBuffer = SpanExtensions.WriteIntegerToSpan(ConnectionHandle, in buffer, 1, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(StartHandle, in remainingBuffer, 2, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(EndHandle, in remainingBuffer, 2, false);
            }

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
    }
}
