/*
 * Builds the GATT client find-by-type-value command and interprets the events it produces. The
 * constructor validates its arguments and packs them into a private payload object. That object
 * goes to the base class together with a filter set holding the two event codes this procedure
 * uses. While the procedure runs, ParseAsyncEventMessagesForOperationUpdatesOrCompletion turns
 * each group-found event for this connection into a response. It turns the matching
 * procedure-complete event into one packed final status code.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// Finds groups of attributes in the specified range that match the the specified type and value.
    /// Must complete with gatt_procedure_complete.
    /// Asynchronous events:  attclient_group_found
    /// </summary>
    public class FindAttributeGroupByTypeAndValueCommand : AsynchronousGattProcedureCommand<AttClientGroupFoundEvent>, IFindAttributeGroupByTypeAndValueCommand
    {
        /// <summary>
        /// The defaults 0x1 and 0xFFFF span every handle value the payload accepts. Bad arguments
        /// throw here, from the payload constructor, before anything is sent.
        /// </summary>
        public FindAttributeGroupByTypeAndValueCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, Uuid attributeTypeToFind, IReadOnlyCollection<byte> valueToFind, int startHandle = 0x1, int endHandle = 0xFFFF) : base(transactionAgent, connectionHandle, CommandClassId.GattClient, (int)GattClientCommand.FindByTypeValue, true, GattClientEvents, new FindByTypeValueArguments(connectionHandle, startHandle, endHandle, attributeTypeToFind, valueToFind))
        {

        }

        /// <summary>
        /// Passed to the base constructor as the asynchronous event filter: group-found and
        /// procedure-complete, both in the GattClient class.
        /// </summary>
        private static readonly HashSet<(CommandClassId, byte)> GattClientEvents
            = new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.GattClient, (byte)GattClientEvent.AttributeGroupFound),
                (CommandClassId.GattClient, (byte)GattClientEvent.ProcedureComplete),
            };

        /// <summary>
        /// Returns true with finalStatusCode set when this connection's procedure ends, and true
        /// with response set for this connection's group-found events. Every other case returns
        /// false.
        /// </summary>
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out AttClientGroupFoundEvent? response, out int? finalStatusCode)
        {
            response = null;
            finalStatusCode = null;
            
            // just take the atthandlevalue and return the procedure complete event value
            if (CheckForGattProcedureCompleteEvent(eventMessage, out GattProcedureCompleteEvent procedureCompleteResult))
            {
                // ripe out our "atthandlevalue" from the procedure complete event
                finalStatusCode = (procedureCompleteResult.ResultCode << 16) + procedureCompleteResult.AttHandleAtProcedureEnd;
                // Example of the packing above: ResultCode 1 and AttHandleAtProcedureEnd 0x0025
                // give (1 << 16) + 0x25 = 0x10025. The result code sits above the low 16 bits and
                // the handle sits in them.
                return true;
            }

            var (commandClass, responseCode) = eventMessage.GetCommandClassAndCode();

            // the gatt_procedure_complete for this command has already been handled on the preceding line 
            if(commandClass == CommandClassId.GattClient && responseCode == (int)GattClientEvent.ProcedureComplete)
            {
                // A procedure-complete event that reaches this point belongs to another
                // connection, so it is ignored instead of being misread as a group-found event.
                return false;
            }

            // Every other message is read as a group-found event, the only other code in the
            // filter set.
            response = new AttClientGroupFoundEvent(eventMessage);

            // A group-found event for another connection gives false, though response still holds
            // the parsed event.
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
        bool IAsynchronousCommand<AttClientGroupFoundEvent>.TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out AttClientGroupFoundEvent? parsedResponse, out int? finalStatusCode)
        {
            return TryParseEventResponseOrGetFinalStatusCode(in eventMessage, out parsedResponse, out finalStatusCode);
        }

        /// <summary>
        /// Payload layout: 1 byte connection handle, 2 bytes start handle, 2 bytes end handle and 2
        /// bytes attribute type, followed by the value as BluegigaByteArray writes it.
        /// </summary>
        private class FindByTypeValueArguments : IWriteToBuffer, IHasDataLength
        {
            public FindByTypeValueArguments(int connectionHandle, int startHandle, int endHandle, Uuid uuidType, IReadOnlyCollection<byte> valueToFind)
            {
                // A null UUID counts as length 0, so null and any UUID that isn't exactly 2 bytes
                // long both throw.
                if ((uuidType?.Count ?? 0) != 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(uuidType), "The Find By Type command requires a 2 octect attribute type UUId as an argument.");
                }

                // Null or empty values throw, because at least one byte must be searched for.
                if ((valueToFind?.Count ?? 0) < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(valueToFind), "The Find By Type command requires at least one byte of data to look for in attribute values.");
                }

                // The connection handle must lie in 0 to 255 because it is written as one byte.
                // The start and end handles must lie in 1 to 65535, so the ushort casts never
                // wrap.
                ConnectionHandle = connectionHandle.ThrowIfOutOfBounds(nameof(connectionHandle), ushort.MinValue, byte.MaxValue);
                StartHandle = (ushort)startHandle.ThrowIfOutOfBounds(nameof(startHandle), 1, ushort.MaxValue);
                EndHandle = (ushort)endHandle.ThrowIfOutOfBounds(nameof(endHandle), 1, ushort.MaxValue);
                UuidTypeToFind = uuidType;
                ValueToFind = new BluegigaByteArray(valueToFind);
            }

            public int ConnectionHandle { get; }
            public ushort StartHandle { get; }
            public ushort EndHandle { get; }
            public Uuid UuidTypeToFind { get; }
            public BluegigaByteArray ValueToFind { get; }

            /// <summary>
            /// The fixed 7 bytes from the layout, plus whatever length the value array reports for
            /// itself.
            /// </summary>
            public int DataLength => 1 + 2 + 2 + 2 + ValueToFind.DataLength;


            /// <summary>
            /// Converts the type and value arguments to their byts arrays and writes them to the buffer
            /// </summary>
            public void WriteToBuffer(in Span<byte> buffer)
            {
                // Each call writes one integer and returns the part of the span after it, so the
                // writes land at offsets 0, 1 and 3.
                var remainingBuffer = SpanExtensions.WriteIntegerToSpan(ConnectionHandle, in buffer, 1, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(StartHandle, in remainingBuffer, 2, false);
                remainingBuffer = SpanExtensions.WriteIntegerToSpan(EndHandle, in remainingBuffer, 2, false);

                // gatt expects the uuid to be little endian as well, and since our private byte[] reader returns it
                // in big endian format, we need to reverse it first

                ((IEnumerable<byte>)UuidTypeToFind).Reverse().ToArray().AsSpan(0, 2).CopyTo(remainingBuffer);

                // CopyTo above doesn't advance the span, so the 2 UUID bytes are skipped here by
                // hand. For example, stored bytes AB CD are written as CD AB.
                remainingBuffer = remainingBuffer.Slice(2);

                // The value goes last, starting at offset 7.
                ValueToFind.WriteToBuffer(in remainingBuffer);
            }

            /// <summary>
            /// Explicit interface implementation that forwards to the public WriteToBuffer.
            /// </summary>
            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
        
    }
}
