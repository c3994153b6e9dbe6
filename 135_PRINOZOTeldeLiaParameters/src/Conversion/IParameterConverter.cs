/*
 * Declares conversions from firmware parameter groups into anchored, digital or anchored element
 * values for one firmware configuration version. Each group is keyed by a string and holds a
 * sequence of name and value pairs. It also gives the preset indices that a version supports and
 * maps legacy manufacturer data area names to current ones.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.TeldeLia.Parameters.Conversion
{
    /// <summary>
    /// Turns firmware parameter values, grouped by memory block, into the parameters the program
    /// uses, and old manufacturer data area names into the latest ones.
    /// </summary>
    public interface IParameterConverter
    {
        IReadOnlyList<int> GetSupportedPresetIndices(FirmwareConfigurationVersion configurationVersion);

        AnchoredInstrumentValues ConvertFirmwareParametersToAnchoredDormerexParameters(
            IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
            FirmwareConfigurationVersion configurationVersion);

        DigitalInstrumentValues ConvertFirmwareParametersToDigitalDormerexParameters(
            IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
            FirmwareConfigurationVersion configurationVersion);

        /// <summary>
        /// Takes string names mapped to string values, read according to the identity type, and
        /// returns digital values.
        /// </summary>
        DigitalInstrumentValues ConvertLegacyMdaParametersToLatestParameters(MdaIdentityType identityType, IDictionary<string, string> parameters);

        /// <summary>
        /// Besides whole values, this overload takes partial parameters, whose values are maps from
        /// an int key to a value.
        /// </summary>
        AnchoredInstrumentElementValues ConvertFirmwareParametersToAnchoredInstrumentElementValues(
            IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
            IDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>> groupedPartialParameters,
            FirmwareConfigurationVersion configurationVersion);

        /// <summary>
        /// This overload starts from digital values that were already converted, not from firmware
        /// groups.
        /// </summary>
        AnchoredInstrumentElementValues ConvertFirmwareParametersToAnchoredInstrumentElementValues(
            DigitalInstrumentValues digitalValuesBeforeElementConversion,
            FirmwareConfigurationVersion configurationVersion);
    }
}
