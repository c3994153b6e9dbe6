namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    /// <summary>
    /// A service the GATT client store can add characteristics to and mark as fully discovered.
    /// </summary>
    internal interface IUpdateableGattService : IBleService, IHasBleAttributeDescendants<IBleCharacteristic>
    {
    }
}
