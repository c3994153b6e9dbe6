/*
 * Integer version: normalized = parameter − (max − normalizedMax). For example, parameter 17, max
 * 20 and normalizedMax 10 give 7, which undoes the integer normalized-to-parameter translator.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedParameterValueToNormalizedValueTranslatorForInt : GainBasedParameterValueToNormalizedValueTranslator<int>
    {
        public GainBasedParameterValueToNormalizedValueTranslatorForInt(IEnumerable<int> absoluteMaximumValues, int normalizedMaximumValue) 
            : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override int GetNormalizedValue(int parameterValue, int absoluteMaximumValue)
        {
            return parameterValue - (absoluteMaximumValue - NormalizedMaximumValue);
        }
    }
}
