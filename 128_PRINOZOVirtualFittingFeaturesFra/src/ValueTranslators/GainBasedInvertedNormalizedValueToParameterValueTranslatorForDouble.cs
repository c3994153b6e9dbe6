/*
 * Inverted normalized-to-parameter mapping: parameter = max + (normalizedMax − normalized). For
 * example, max 10, normalizedMax 0 and normalized 3 give 7. The matching inverted reverse
 * translator turns 7 back into 3.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedInvertedNormalizedValueToParameterValueTranslatorForDouble : GainBasedNormalizedValueToParameterValueTranslator<double>
    {
        public GainBasedInvertedNormalizedValueToParameterValueTranslatorForDouble(IEnumerable<double> absoluteMaximumValues, double normalizedMaximumValue)
            : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override double GetParameterValue(double normalizedValue, double absoluteMaximumValue)
        {
            return absoluteMaximumValue + (NormalizedMaximumValue - normalizedValue);
        }
    }
}
