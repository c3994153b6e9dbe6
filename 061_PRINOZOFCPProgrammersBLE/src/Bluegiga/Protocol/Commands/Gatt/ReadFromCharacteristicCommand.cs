/*
 * Builds the GATT client read-by-handle command for a single attribute and interprets its events.
 * It sends a 3-byte payload holding the connection handle and the attribute handle, with a filter
 * set of the attribute-value and procedure-complete event codes.
 * ParseAsyncEventMessagesForOperationUpdatesOrCompletion returns each attribute-value event for
 * this connection as a response. It packs the matching procedure-complete event into one final
 * status code.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Read an attribute from a server by handle
    /// Must complete with gatt_procedure_complete.
    /// Asynchronous events: attclient_attribute_value
    /// </summary>
    internal class ReadFromCharacteristicCommand : AsynchronousGattProcedureCommand<AttClientAttributeValueEvent>
    {
        /// <summary>
        /// The command code is given as the literal 8. The connection handle is cast to byte for
        /// the payload, and the attribute handle already has the 2-byte ushort range the payload
        /// writes.
        /// </summary>
        public ReadFromCharacteristicCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, ushort attributeHandle) : base(transactionAgent, connectionHandle, CommandClassId.GattClient, 8, true, GattClientEvents, new ReadCharacteristicCommandArguments((byte)connectionHandle, attributeHandle))
        {

        }
        /// <summary>
        /// Returns true with finalStatusCode when this connection's procedure ends, and true with
        /// response for this connection's attribute-value events. Otherwise it returns false.
        /// </summary>
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out AttClientAttributeValueEvent? response, out int? finalStatusCode)
        {
            response = null;
            finalStatusCode = null;
            
            // just take the atthandlevalue and return the procedure complete event value
            if (CheckForGattProcedureCompleteEvent(eventMessage, out GattProcedureCompleteEvent procedureCompleteResult))
            {
                // ripe out our "atthandlevalue" from the procedure complete event
                finalStatusCode = (procedureCompleteResult.ResultCode << 16) + procedureCompleteResult.AttHandleAtProcedureEnd;
                // Example of the packing above: ResultCode 1 and handle 0x0003 give 0x10003.
                return true;
            }

            var (commandClass, responseCode) = eventMessage.GetCommandClassAndCode();

            // the gatt_procedure_complete for this command has already been handled on the preceding line 
            if(commandClass == CommandClassId.GattClient && responseCode == (int)GattClientEvent.ProcedureComplete)
            {
                // A procedure-complete event for another connection is ignored rather than parsed
                // as an attribute value.
                return false;
            }

            // Any other message is read as an attribute-value event, the only other code in the
            // filter set.
            response = new AttClientAttributeValueEvent(eventMessage);

            if(response.ConnectionHandle == this.ConnectionHandle)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Declared below the constructor, but static initializers run before any instance is
        /// built, so the constructor always gets the filled set.
        /// </summary>
        private static readonly HashSet<(CommandClassId, byte)> GattClientEvents
            = new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.GattClient, (byte)GattClientEvent.AttributeValue),
                (CommandClassId.GattClient, (byte)GattClientEvent.ProcedureComplete),
            };

        /// <summary>
        /// Fixed 3-byte payload: the connection handle at offset 0 and the attribute handle in the
        /// 2 bytes at offset 1.
        /// </summary>
        private readonly struct ReadCharacteristicCommandArguments : IWriteToBuffer, IHasDataLength
        {
            public ReadCharacteristicCommandArguments(byte connectionHandle, ushort attributeHandle)
            {
                ConnectionHandle = connectionHandle;
                AttributeHandle = attributeHandle;
            }

            public byte ConnectionHandle { get; }
            public ushort AttributeHandle { get; }

            public int DataLength => 1 + 2;

            public void WriteToBuffer(in Span<byte> buffer)
            {
                var remainingBuffer = buffer;

                // The handle is already a byte, so it is stored directly rather than through
                // WriteIntegerToSpan.
                remainingBuffer[0] = ConnectionHandle;
                remainingBuffer = remainingBuffer.Slice(1);

                SpanExtensions.WriteIntegerToSpan(AttributeHandle, in remainingBuffer, 2, false);
            }

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
    }
}
