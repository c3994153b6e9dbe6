using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore
{
    /// <summary>
    ///     This command allows the user to erase (wipe) any persistent store key including external bond keys,
    ///     CCCD attribute records etc.  There is no command to set the contents of these records.  They must either be set by
    ///     one of the events with data written to persistent store that may trigger callbacks.  For that reason we focus on
    ///     erasing them only
    /// </summary>
    internal class PersistentStoreEraseKeyCommand : CommandWithImmediateResponse
    {
        /// <summary>
        ///     The index of the bond key slot we want to operate on. Each bond persistent store record can store MAX_BONDS bonding
        ///     records at sequential indices
        /// </summary>
        /// <param name="storeKey"></param>
        /// <param name="slotIndex"></param>
        public PersistentStoreEraseKeyCommand(PersistentStoreKey storeKey, int slotIndex = 0) : base(
            CommandClassId.PersistentStore, 0x05, payload:
            new ByteRequestPayload(
                BitConverter.GetBytes(storeKey.AddSlotIndexPrefixToPersistenStoreKeyIfRequired(slotIndex))))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // The reply is not inspected, so an erase never reports failure.
            resultPayloadIfAny = default;
            requestSucceeded = true;
            return 0;
        }
    }
}
