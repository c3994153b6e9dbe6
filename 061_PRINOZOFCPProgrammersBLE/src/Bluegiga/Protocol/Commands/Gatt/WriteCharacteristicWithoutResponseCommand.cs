/*
 * Builds the GATT client write-without-response command and parses the immediate response that
 * follows it. The payload is the connection handle as one byte, the 2-byte attribute handle and
 * then the data bytes. The response parser checks that the first response byte matches this
 * command's connection handle. It then reads the 2-byte result after it, and only a result of 0
 * counts as success.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events;
using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt
{
    /// <summary>
    /// THis should throw an exception if the response doesn't match the connection handle, which would imply something is wrong with the protocol
    /// </summary>
    internal class WriteCharacteristicWithoutResponseCommand : CommandWithImmediateResponse
    {
        /// <summary>
        /// Kept for comparison with the connection handle echoed in the response.
        /// </summary>
        private readonly int _connectionHandle;

        public WriteCharacteristicWithoutResponseCommand(int connectionHandle, ushort attributeHandle, byte[] writeData) : base(CommandClassId.GattClient, (int)GattClientCommand.WriteWithoutResponse, true, new WriteCharacteristicCommandArguments((byte)connectionHandle, attributeHandle, writeData))
        {
            _connectionHandle = connectionHandle;
        }

        /// <summary>
        /// Returns the raw result code; resultPayloadIfAny is always empty for this command.
        /// </summary>
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = new ReadOnlyMemory<byte>();
            // The first payload byte is the connection handle; a mismatch throws
            // BleProgrammerCommunicationException instead of returning a result.
            int connectionHandle = SpanExtensions.ParseIntegerFromSpan(response.Payload, 1, true);

            if (connectionHandle != _connectionHandle)
            {
                throw new BleProgrammerCommunicationException($"Received an unexpected response {response} which didn't match the write without response's connection handle {connectionHandle}");
            }

            // Skips the 1-byte connection handle, so the 2-byte result is read from offset 1.
            var resultBytes = response.Payload.Slice(1);

            // the actual result value being trasnmitted is after the connection handle
            int result = SpanExtensions.ParseIntegerFromSpan(resultBytes, 2, true);

            // Example: payload 02 00 00 with connection handle 2 passes the check, reads result 0
            // and reports success; any nonzero result reports failure.
            requestSucceeded = result == 0;

            return result;
        }

        private class WriteCharacteristicCommandArguments : IWriteToBuffer, IHasDataLength
        {
            public WriteCharacteristicCommandArguments(byte connectionHandle, ushort attributeHandle, byte[] data)
            {
                ConnectionHandle = connectionHandle;
                AttributeHandle = attributeHandle;
                // The data array is wrapped as is, and its bytes are written after the 3 fixed
                // bytes.
                Data = new BluegigaByteArray(new ReadOnlyMemory<byte>(data), false);
            }

            public byte ConnectionHandle { get; }
            public ushort AttributeHandle { get; }
            public BluegigaByteArray Data { get; }

            public int DataLength => 1 + 2 + Data.DataLength;

            /// <summary>
            /// Writes the connection handle at offset 0 and the attribute handle at offset 1, then
            /// the data from offset 3 onward, matching DataLength.
            /// </summary>
            public void WriteToBuffer(in Span<byte> buffer)
            {
                var remainingBuffer = buffer;

                remainingBuffer[0] = ConnectionHandle;

                remainingBuffer = remainingBuffer.Slice(1);

                remainingBuffer = SpanExtensions.WriteIntegerToSpan(AttributeHandle, in remainingBuffer, 2, false);

                Data.WriteToBuffer(in remainingBuffer);
            }

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
    }
}
