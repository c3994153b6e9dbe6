/*
 * Subtracts the gap between the maximum and the normalized maximum: normalized = parameter − (max
 * − normalizedMax). For example, parameter 17, max 20 and normalizedMax 10 give 7.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedParameterValueToNormalizedValueTranslatorForDouble : GainBasedParameterValueToNormalizedValueTranslator<double>
    {
        public GainBasedParameterValueToNormalizedValueTranslatorForDouble(IEnumerable<double> absoluteMaximumValues, double normalizedMaximumValue) : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override double GetNormalizedValue(double parameterValue, double absoluteMaximumValue)
        {
            return parameterValue - (absoluteMaximumValue - NormalizedMaximumValue);
        }
    }
}
