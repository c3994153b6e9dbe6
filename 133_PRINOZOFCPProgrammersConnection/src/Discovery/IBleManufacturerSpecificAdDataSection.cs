namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// An advertising data section that belongs to one manufacturer.
    /// </summary>
    public interface IBleManufacturerSpecificAdDataSection : IBleAdvertisingData
    {
        ushort CompanyId { get; }
    }
}
