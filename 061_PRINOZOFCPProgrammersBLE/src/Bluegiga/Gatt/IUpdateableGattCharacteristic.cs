namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    /// <summary>
    /// A characteristic that descriptors can be added to and marked as fully discovered.
    /// </summary>
    internal interface IUpdateableGattCharacteristic : IBleCharacteristic, IHasBleAttributeDescendants<IBleDescriptor>
    {
    }
}
