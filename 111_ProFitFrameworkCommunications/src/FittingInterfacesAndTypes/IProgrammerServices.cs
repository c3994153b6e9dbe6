namespace ProFit.Framework.Communications.FittingInterfacesAndTypes
{
    /// <summary>
    /// API for controlling a fitting support programmer such as Noah-Link.
    /// Unless stated otherwise, all methods are blocking with saftey timeouts.
    /// All methods that require user input or that block for any significant
    /// time will have a timeout.  Destructive methods will not timeout.
    /// </summary>
    public interface IProgrammerServices
    {
        /// <summary>
        /// Gets information about current firmware revision
        /// </summary>
        /// <returns>The firmware revision</returns>
        string GetProgrammerFirmware();
    }
}
