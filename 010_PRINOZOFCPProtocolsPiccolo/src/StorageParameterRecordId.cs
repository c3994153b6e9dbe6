namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// The record of a storage parameter that a read by id names: the current values are the 5 the protocol reads the
    /// boot count with.
    /// </summary>
    public enum StorageParameterRecordId : ushort
    {
        CurrentValues = 5,
    }
}
