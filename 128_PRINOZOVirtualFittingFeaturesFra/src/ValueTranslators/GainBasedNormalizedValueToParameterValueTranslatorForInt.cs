/*
 * Integer version of the normalized-to-parameter shift: parameter = max − (normalizedMax −
 * normalized). For example, max 20, normalizedMax 10 and normalized 7 give 17.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class GainBasedNormalizedValueToParameterValueTranslatorForInt : GainBasedNormalizedValueToParameterValueTranslator<int>
    {
        public GainBasedNormalizedValueToParameterValueTranslatorForInt(IEnumerable<int> absoluteMaximumValues, int normalizedMaximumValue) 
            : base(absoluteMaximumValues, normalizedMaximumValue)
        {
        }

        protected override int GetParameterValue(int normalizedValue, int absoluteMaximumValue)
        {
            return absoluteMaximumValue - (NormalizedMaximumValue - normalizedValue);
        }
    }
}
