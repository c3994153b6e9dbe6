namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    /// Deletes the bond keys of one bonding slot of the dongle.
    /// </summary>
    public interface IClearBondKeysCommand : IBluegigaRequestWithImmediateResponse
    {
    }
}
