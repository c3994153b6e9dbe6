/*
 * Command class bytes for the protocol: the named members count 0 to 7 in order, and Invalid is
 * 0xFF.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    public enum CommandClassId : byte
    {
        System,
        PersistentStore,
        GattServer,
        Connection,
        GattClient,
        SecurityManager,
        GenericAccessProfile,
        Hardware,
        Invalid = 0xFF
    }
}
