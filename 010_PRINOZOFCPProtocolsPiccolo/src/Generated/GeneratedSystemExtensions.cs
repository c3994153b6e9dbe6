#pragma warning disable SA1507 // Code should not contain multiple blank lines in a row
#pragma warning disable SA1508 // Closing braces should not be preceded by blank line

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// *** START KNOWN_ISSUE_HANDWRITTEN ***
    /// The purpose of this file is to extend the result of code generation.
    /// The file must be in the "Generated" folder to cause build generation failure on handwritten name collisions.
    /// This file is similar to a partial class for a handwritten class except that it must be "static partial class".
    /// A partial class is not practical since the class is implemented in the interface definition file.
    /// *** END KNOWN_ISSUE_HANDWRITTEN ***
    /// </summary>
    public static class GeneratedSystemExtensions
    {
        /// <summary>
        /// Determines whether the DSP the FCP has queried detects battery power.
        /// </summary>
        /// <param name="response">Contains information about the battery status.</param>
        /// <returns>true if the DSP detects battery power; otherwise, false.</returns>
        public static bool IsOnBatteryPower(this ISysGetBatteryStatusV1Response response)
        {
            // Any voltage reading below 1280 counts as battery power; 1280 itself and above do
            // not.
            return response.Voltage < 1280;
        }

        /// <summary>
        /// Determines whether the data element is an ADC offset trim element.
        /// </summary>
        /// <param name="value">The data element.</param>
        /// <returns>true if the data element is an ADC offset trim element; otherwise, false.</returns>
        public static bool IsAdcOffsetTrim(this DeviceManufacturingDataIds value)
        {
            // The ADC offset trim elements are the even IDs from 1192 to 1238 inclusive, 24
            // elements in all. Odd IDs in that span are not trim elements.
            var id = (int)value;
            return id >= 1192 && id <= 1238 && id % 2 == 0;
        }
    }
}
