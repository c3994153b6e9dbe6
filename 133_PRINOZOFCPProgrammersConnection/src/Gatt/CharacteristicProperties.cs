using System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// What a GATT characteristic allows, as its properties byte gives it.
    /// </summary>
    [Flags]
    public enum CharacteristicProperties
    {
        None = 0,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
