namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// A GATT characteristic of a device, named by its service and its own UUID.
    /// </summary>
    public interface IGattCharacteristic
    {
        Uuid ServiceUuid { get; }

        Uuid CharacteristicUuid { get; }
    }
}
