/*
 * Inverted parameter-to-normalized mapping: normalized = normalizedMax + max − parameter. For
 * example, normalizedMax 0, max 10 and parameter 7 give 3, which undoes the inverted
 * normalized-to-parameter translator.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedInvertedParameterValueToNormalizedValueTranslatorForDouble : GainBasedParameterValueToNormalizedValueTranslator<double>
    {
        public GainBasedInvertedParameterValueToNormalizedValueTranslatorForDouble(IEnumerable<double> absoluteMaximumValues, double normalizedMaximumValue) : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override double GetNormalizedValue(double parameterValue, double absoluteMaximumValue)
        {
            return NormalizedMaximumValue + absoluteMaximumValue- parameterValue;
        }
    }
}
