namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore
{
    /// <summary>
    /// Writes one key of the dongle's persistent store.
    /// </summary>
    public interface IPersistentStoreWriteKeyCommand : IBluegigaRequestWithImmediateResponse
    {
    }
}
