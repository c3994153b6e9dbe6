using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Creates the paired translators for gain and MaxOutput adjustments. One translates from
    /// parameter to value and the other from value to parameter. Both take the same absolute
    /// maximums per entry, normalized maximum and MaxOutput flag. Pass identical arguments to both
    /// so that a round trip maps back to the starting value.
    /// </summary>
    public interface IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper
    {
        /// <summary>
        /// Gets an IGainBasedValueTranslator for use when translating between Parameter and Value.
        /// </summary>
        /// <param name="absoluteMaximumValues">The absolute maximum values.</param>
        /// <param name="normalizedMaximumValue">The normalized maximum value.</param>
        /// <param name="isMaxOutputAdjustment">If true, the value translator being created is for MaxOutput gain values.</param>
        /// <returns>
        /// The IGainBasedValueTranslator to use when translating a gain based parameter into its corresponding value.
        /// </returns>
        IGainBasedValueTranslator<double> GetGainBasedParameterToValueTranslator(IReadOnlyList<double> absoluteMaximumValues, double normalizedMaximumValue, bool isMaxOutputAdjustment);

        /// <summary>
        /// Gets an IGainBasedValueTranslator for use when translating between Value and Parameter.
        /// </summary>
        /// <param name="absoluteMaximumValues">The absolute maximum values.</param>
        /// <param name="normalizedMaximumValue">The normalized maximum value.</param>
        /// <param name="isMaxOutputAdjustment">If true, the value translator being created is for MaxOutput gain values.</param>
        /// <returns>
        /// The IGainBasedValueTranslator to use when translating a gain based value into its corresponding parameter.
        /// </returns>
        IGainBasedValueTranslator<double> GetGainBasedValueToParameterTranslator(IReadOnlyList<double> absoluteMaximumValues, double normalizedMaximumValue, bool isMaxOutputAdjustment);
    }
}
