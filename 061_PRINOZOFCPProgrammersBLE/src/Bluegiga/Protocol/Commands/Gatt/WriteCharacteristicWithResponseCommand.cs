/*
 * Writes bytes to one GATT attribute on a connection and finishes when the adapter's
 * procedure-complete event arrives. Only that event is registered, and the nested argument class
 * serialises the connection handle, attribute handle and data. The parse method folds the event's
 * result code and final attribute handle into one status integer.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    using Serial.Transport;

    internal class WriteCharacteristicWithResponseCommand : AsynchronousGattProcedureCommand<GattProcedureCompleteEvent>
    {
        private static readonly HashSet<ValueTuple<CommandClassId, byte>> GattClientEvents = new HashSet<ValueTuple<CommandClassId, byte>>
        {
            (CommandClassId.GattClient, (byte)GattClientEvent.ProcedureComplete)
        };

        /// <summary>
        /// The connection handle is narrowed to a byte for the request payload.
        /// </summary>
        public WriteCharacteristicWithResponseCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle, ushort attributeHandle, byte[] writeData) : base(transactionAgent, connectionHandle, CommandClassId.GattClient, (byte)GattClientCommand.WriteWithResponse, expectsResponse:true, GattClientEvents, new WriteCharacteristicCommandArguments((byte)connectionHandle, attributeHandle, writeData))
        {
        }

        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out GattProcedureCompleteEvent response, out int? finalStatusCode)
        {
            response = default;
            finalStatusCode = null;

            // A message that is not a procedure-complete event returns false, with a default
            // response and no status.
            if (CheckForGattProcedureCompleteEvent(in eventMessage, out var gattProcedureCompleteResult))
            {
                // The result code goes in the upper 16 bits and the attribute handle in the lower
                // 16: result 1 with handle 5 gives 65536 + 5 = 65541.
                finalStatusCode = (gattProcedureCompleteResult.ResultCode << 16) + gattProcedureCompleteResult.AttHandleAtProcedureEnd;

                response = new GattProcedureCompleteEvent(in eventMessage);
                return true;
            }
            return false;
        }

        private class WriteCharacteristicCommandArguments : IWriteToBuffer, IHasDataLength
        {
            public WriteCharacteristicCommandArguments(byte connectionHandle, ushort attributeHandle, byte[] data)
            {
                ConnectionHandle = connectionHandle;
                AttributeHandle = attributeHandle;
                var dataMemory = new ReadOnlyMemory<byte>(data);
                this.Data = new BluegigaByteArray(in dataMemory, false);
            }

            public byte ConnectionHandle { get;  }
            public ushort AttributeHandle { get;  }
            public BluegigaByteArray Data { get;  }
            /// <summary>
            /// One connection-handle byte plus the 2-byte attribute handle, then as many bytes as
            /// the BluegigaByteArray encoding reports for the data.
            /// </summary>
            public int DataLength => 3 + this.Data.DataLength;
            /// <summary>
            /// The buffer must hold at least DataLength bytes; fields are written in the order
            /// connection handle, attribute handle, then data.
            /// </summary>
            public void WriteToBuffer(in Span<byte> buffer)
            {
                var sliceableBuffer = buffer;
                sliceableBuffer[0] = ConnectionHandle;
                sliceableBuffer = sliceableBuffer.Slice(1);
                sliceableBuffer = SpanExtensions.WriteIntegerToSpan(AttributeHandle, in sliceableBuffer, 2, false);
                this.Data.WriteToBuffer(sliceableBuffer);
            }

            /// <summary>
            /// This explicit interface member forwards to the public method, so both call paths
            /// write the same bytes.
            /// </summary>
            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
    }
}
