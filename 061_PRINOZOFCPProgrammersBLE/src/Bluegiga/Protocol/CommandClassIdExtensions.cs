/*
 * Turns a raw command code into the enum type that matches its command class and returns it as
 * Enum. The same byte then reads as a system, GAP, GATT server or client, connection, persistent
 * store or security manager command.
 */
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    using Commands;

    public static class CommandClassIdExtensions
    {
        public static Enum GetCommandIdAsEnumeration(this CommandClassId commandClassId, byte commandId)
        {
            // The casts do not check the code, so an undefined code still gives an enum value
            // holding that number.
            switch (commandClassId)
            {
                case CommandClassId.System:
                    return (CommandIds.SystemCommand)commandId;

                case CommandClassId.GenericAccessProfile:
                    return (CommandIds.GapCommand)commandId;

                case CommandClassId.GattServer:
                    return (CommandIds.GattServerCommand)commandId;

                case CommandClassId.GattClient:
                    return (CommandIds.GattClientCommand)commandId;

                case CommandClassId.Connection:
                    return (CommandIds.ConnectionCommand)commandId;

                case CommandClassId.PersistentStore:
                    return (CommandIds.PersistentStoreCommand)commandId;

                case CommandClassId.SecurityManager:
                    return (CommandIds.SecurityManagerCommand)commandId;

                // Invalid, and any class without a case here, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(commandClassId));
            }
        }
    }
}
