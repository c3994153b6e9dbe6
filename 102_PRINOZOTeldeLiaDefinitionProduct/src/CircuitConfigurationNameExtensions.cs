/*
 * Maps a CircuitConfigurationName to its counterpart with or without the IFM segment by editing
 * the enum member name as text and parsing it back. Both methods report failure by returning false
 * with Unknown.
 */
using System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public static class CircuitConfigurationNameExtensions
    {
        private const string InwardFacingMicrophoneSegment = "IFM";
        private const string SegmentSeparator = "_";

        public static bool TryGetCircuitConfigurationWithInwardMic(
            this CircuitConfigurationName circuitConfigurationNameWithoutIfm,
            out CircuitConfigurationName circuitConfigurationNameWithIfm)
        {
            // This is a case-sensitive match anywhere in the name, so a name that already holds
            // IFM is returned as is.
            if (circuitConfigurationNameWithoutIfm.ToString().Contains(InwardFacingMicrophoneSegment))
            {
                circuitConfigurationNameWithIfm = circuitConfigurationNameWithoutIfm;
                return true;
            }

            // Appends "_IFM" and parses the result, so X becomes X_IFM only when that member
            // exists. A value with no member name formats as digits and will not parse.
            if (Enum.TryParse(circuitConfigurationNameWithoutIfm + "_" + InwardFacingMicrophoneSegment,
                out circuitConfigurationNameWithIfm))
            {
                return true;
            }

            circuitConfigurationNameWithIfm = CircuitConfigurationName.Unknown;
            return false;
        }

        public static bool TryGetCircuitConfigurationWithoutInwardMic(
            this CircuitConfigurationName circuitConfigurationNameWithIfm,
            out CircuitConfigurationName circuitConfigurationNameWithoutIfm)
        {
            if (!circuitConfigurationNameWithIfm.ToString().Contains(InwardFacingMicrophoneSegment))
            {
                circuitConfigurationNameWithoutIfm = circuitConfigurationNameWithIfm;
                return true;
            }
            
            // Removes the first IFM together with the one character before it: for X_IFM_Y, IFM
            // sits at 2, so four characters from index 1 go, leaving X_Y. A name starting with IFM
            // gives -1, and Remove throws.
            var startIndex = circuitConfigurationNameWithIfm.ToString().IndexOf(
                InwardFacingMicrophoneSegment, StringComparison.InvariantCultureIgnoreCase) - SegmentSeparator.Length;
            var length = InwardFacingMicrophoneSegment.Length + SegmentSeparator.Length;
            var enumStringWithoutIfm = circuitConfigurationNameWithIfm.ToString().Remove(startIndex, length);

            if (Enum.TryParse(enumStringWithoutIfm, out circuitConfigurationNameWithoutIfm))
            {
                return true;
            }

            circuitConfigurationNameWithoutIfm = CircuitConfigurationName.Unknown;
            return false;
        }
    }
}
