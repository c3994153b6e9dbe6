namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Exposes a serial number as text.
    /// </summary>
    public interface IHasSerialNumber
    {
        /// <summary>
        /// Gets the serial number
        /// </summary>
        string SerialNumber { get; }
    }
}
