/*
 * Non-inverted mapping: parameter = max − (normalizedMax − normalized). For example, max 20,
 * normalizedMax 10 and normalized 7 give 17. The parameter-to-normalized double translator maps 17
 * back to 7.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedNormalizedValueToParameterValueTranslatorForDouble : GainBasedNormalizedValueToParameterValueTranslator<double>
    {
        public GainBasedNormalizedValueToParameterValueTranslatorForDouble(IEnumerable<double> absoluteMaximumValues, double normalizedMaximumValue) 
            : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override double GetParameterValue(double normalizedValue, double absoluteMaximumValue)
        {
            return absoluteMaximumValue - (NormalizedMaximumValue - normalizedValue);
        }
    }
}
