namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Provides extension methods for hardware parameter set styles.
    /// </summary>
    public static class HardwareParameterSetStyleExtensions
    {
        /// <summary>
        /// Determines whether hearing aid configuration supports led
        /// </summary>
        /// <param name="hardwareParameterSetStyle">the hardware parameters set style of the device</param>
        /// <returns>True if hearing aid configuration supports led otherwise false.</returns>
        public static bool SupportsLed(string hardwareParameterSetStyle)
        {
            // Ordinal, case-sensitive equality against one exact style name; any other style, a
            // differently cased name, or null returns false.
            return hardwareParameterSetStyle == "OrionRicBleNfmiLiIonV3";
        }
    }
}
