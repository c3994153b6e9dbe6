/*
 * Builds the GATT client read-by-type command, which reads attribute values of a given 2-byte type
 * within a handle range, and interprets its events. The constructor validates the arguments and
 * reverses the UUID bytes into a private payload object. That object goes to the base class with a
 * filter set of the two event codes this procedure uses.
 * ParseAsyncEventMessagesForOperationUpdatesOrCompletion returns each attribute-value event for
 * this connection as a response. It packs the matching procedure-complete event into one final
 * status code.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Read an attribute from a server by attribute type
    /// Must complete with gatt_procedure_complete.
    /// Asynchronous events:   attclient_attribute_value
    /// </summary>
    public class ReadAttributeValuesOfTypeInHandleRangeCommand : AsynchronousGattProcedureCommand<AttClientAttributeValueEvent>, IReadAttributeValuesOfTypeInHandleRangeCommand
    {
        /// <summary>
        /// The defaults 0x1 and 0xFFFF cover every handle the payload accepts. A UUID that isn't 2
        /// bytes long, or an out-of-range handle, throws before anything is sent.
        /// </summary>
        public ReadAttributeValuesOfTypeInHandleRangeCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, Uuid attributeTypeToRead, int startHandle = 0x1, int endHandle = 0xFFFF) : base(transactionAgent, connectionHandle, CommandClassId.GattClient, (int)GattClientCommand.ReadAttributeByType, true, GattClientEvents, new FindByTypeValueArguments(connectionHandle, startHandle, endHandle, attributeTypeToRead))
        {

        }

        /// <summary>
        /// Asynchronous event filter given to the base class: attribute-value and
        /// procedure-complete, both in the GattClient class.
        /// </summary>
        private static readonly HashSet<(CommandClassId, byte)> GattClientEvents
            = new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.GattClient, (byte)GattClientEvent.AttributeValue),
                (CommandClassId.GattClient, (byte)GattClientEvent.ProcedureComplete),
            };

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
                // Example of the packing above: ResultCode 2 and handle 0x0010 give (2 << 16) +
                // 0x10 = 0x20010.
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
        /// Explicit interface implementation that forwards to the inherited method of the same
        /// name.
        /// </summary>
        bool IAsynchronousCommand<AttClientAttributeValueEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out AttClientAttributeValueEvent? parsedResponse, out int? finalStatusCode)
        {
            return TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
        }

        /// <summary>
        /// Payload layout: 1 byte connection handle, 2 bytes start handle and 2 bytes end handle,
        /// followed by the reversed UUID bytes as BluegigaByteArray writes them.
        /// </summary>
        private class FindByTypeValueArguments : IWriteToBuffer, IHasDataLength
        {
            public FindByTypeValueArguments(int connectionHandle, int startHandle, int endHandle, Uuid uuidType)
            {
                // A null UUID counts as length 0 and throws here, which also keeps the ToByteArray
                // call below from running on null.
                if ((uuidType?.Count ?? 0) != 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(uuidType), "The Find By Type command requires a 2 octect attribute type UUId as an argument.");
                }

                // The connection handle must fit one byte (0 to 255); the handles must lie in 1 to
                // 65535, so the ushort casts can't wrap.
                ConnectionHandle = connectionHandle.ThrowIfOutOfBounds(nameof(connectionHandle), ushort.MinValue, byte.MaxValue);
                StartHandle = (ushort)startHandle.ThrowIfOutOfBounds(nameof(startHandle), 1, ushort.MaxValue);
                EndHandle = (ushort)endHandle.ThrowIfOutOfBounds(nameof(endHandle), 1, ushort.MaxValue);

                // our raw uuid bytes are in big endian, but the bluegiga expects them to be little endian
                var byteArray = uuidType.ToByteArray().AsMemory();

                // Span.Reverse works in place on the array behind byteArray, so stored bytes AB CD
                // become CD AB before they are wrapped.
                byteArray.Span.Reverse();
                
                UuidTypeToFind = new BluegigaByteArray(byteArray, false);
            }

            public int ConnectionHandle { get; }
            public ushort StartHandle { get; }
            public ushort EndHandle { get; }
            public BluegigaByteArray UuidTypeToFind { get; }

            /// <summary>
            /// The fixed 5 bytes plus the length the UUID array reports for itself.
            /// </summary>
            public int DataLength => 1 + 2 + 2 + UuidTypeToFind.DataLength;


            /// <summary>
            /// Converts the type and value arguments to their byts arrays and writes them to the buffer
            /// </summary>
            public void WriteToBuffer(in Span<byte> buffer)
            {
                var remainingBuffer = SpanExtensions.WriteIntegerToSpan(ConnectionHandle, in buffer, 1, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(StartHandle, in remainingBuffer, 2, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(EndHandle, in remainingBuffer, 2, false);

                // The UUID bytes follow at offset 5, already reversed by the constructor.
                UuidTypeToFind.WriteToBuffer(in remainingBuffer);
            }

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
        
    }
}
