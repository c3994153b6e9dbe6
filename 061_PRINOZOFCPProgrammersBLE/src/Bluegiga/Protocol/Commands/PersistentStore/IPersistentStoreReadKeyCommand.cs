namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore
{
    /// <summary>
    /// Reads one key of the dongle's persistent store; the value comes in the immediate response.
    /// </summary>
    public interface IPersistentStoreReadKeyCommand : IBluegigaRequestWithImmediateResponse
    {
    }
}
