using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore
{
    /// <summary>
    ///     This command allows the master to set the contents of non-bonding persistent store data (e.g. CCCD and User
    ///     Service OOB architecture key pairs) rather than bonding keys
    /// </summary>
    public class PersistentStoreWriteKeyCommand : CommandWithImmediateResponse, IPersistentStoreWriteKeyCommand
    {
        /// <summary>
        ///     Builds a command which will save the data to the specified persistent store key and slot
        /// </summary>
        /// <param name="storeKey"></param>
        /// <param name="slotIndex"></param>
        /// <param name="data"></param>
        public PersistentStoreWriteKeyCommand(PersistentStoreKey storeKey, int slotIndex, ReadOnlyMemory<byte> data) : base(
            CommandClassId.PersistentStore, 0x03, payload:
            new PersistentStoreSaveCommandArguments(storeKey.AddSlotIndexPrefixToPersistenStoreKeyIfRequired(slotIndex), data))
        {
        }

        /// <summary>
        ///     Parameters for the request
        /// </summary>
        private readonly struct PersistentStoreSaveCommandArguments : IWriteToBuffer
        {
            /// <inheritdoc />
            public int DataLength => 2 + DataToWrite.DataLength;

            /// <summary>
            ///     Get the key and slot index to write to
            /// </summary>
            public ushort KeyAndSlotIndex { get; }

            /// <summary>
            ///     Gets the data to write to the specified key slot
            /// </summary>
            public BluegigaByteArray DataToWrite { get; }

            /// <summary>
            ///     Default constructor requires both the key and the data to write
            /// </summary>
            /// <param name="keyAndSlotIndex"></param>
            /// <param name="data"></param>
            public PersistentStoreSaveCommandArguments(in ushort keyAndSlotIndex, in ReadOnlyMemory<byte> data)
            {
                // The data is wrapped once here, and DataLength depends on it: 2 key bytes plus
                // the wrapped length.
                KeyAndSlotIndex = keyAndSlotIndex;
                DataToWrite = new BluegigaByteArray(in data, false);
            }

            /// <inheritdoc />
            public void WriteToBuffer(in Span<byte> buffer)
            {
                // The 2-byte key and slot index is written first. The data follows immediately in
                // the remaining buffer.
                var remainingBuffer = SpanExtensions.WriteIntegerToSpan(KeyAndSlotIndex, buffer, 2, false);
                DataToWrite.WriteToBuffer(in remainingBuffer);
            }
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            requestSucceeded = true;

            //parse result from the one part of the payload
            var commandResponseResult = response.Payload.ParseIntegerFromSpan(2);
            // Any nonzero 2-byte result fails the request, and the raw code is returned.
            if (commandResponseResult != 0)
            {
                requestSucceeded = false;
            }

            return commandResponseResult;
        }
    }
}
