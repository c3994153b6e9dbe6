namespace MineDex.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// The public part of a hearing-aid record that other modules of the office system may read:
    /// the product's type name and its serial number.
    /// </summary>
    public class DevicePublicData
    {
        public string TypeName { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
    }
}
