using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore
{
    /// <summary>
    ///     A command for the bluegiga device to read the specified persistent key store (e.g. external bonds, CCCDs etc)
    /// </summary>
    internal class PersistentStoreReadKeyCommand : CommandWithImmediateResponse, IPersistentStoreReadKeyCommand
    {
        /// <summary>
        ///     Builds a command which will retrieve the specified persistent store key
        /// </summary>
        /// <param name="storeKey"></param>
        /// <param name="slotIndex"></param>
        public PersistentStoreReadKeyCommand(PersistentStoreKey storeKey, int slotIndex = 0) : base(
            CommandClassId.PersistentStore, 0x04, payload:
            new ByteRequestPayload(
                BitConverter.GetBytes(storeKey.AddSlotIndexPrefixToPersistenStoreKeyIfRequired(slotIndex))
            ))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            requestSucceeded = true;
            // The first two payload bytes hold the command error code.
            var commandErrorCode = (ProtocolErrorId) response.Payload[0..2].ParseIntegerFromSpan(2);
            // The returned data starts 6 bytes into the raw message: 1 + 1 for type and size, 2
            // for class and code, and 2 for the error code.
            if (commandErrorCode == 0)
            {
                //everything worked, so return the payload past the message type byte past the size past the command class & code past the error code
                resultPayloadIfAny = response.HeaderAndMessageBytes[(1 + 1 + 2 + 2)..];
            }

            //a command failure error just means the persistent store key doesn't have data, which isn't a transaction failure
            //but an invalid parameter error points to a protocol error or programmer bug.
            //2 bytes for command error id
            else if (commandErrorCode != ProtocolErrorId.InvalidParameter)
            {
                // Any nonzero code other than InvalidParameter fails the request. InvalidParameter
                // is returned as a status while requestSucceeded stays true.
                requestSucceeded = false;
            }

            return (int) commandErrorCode;
        }
    }
}
