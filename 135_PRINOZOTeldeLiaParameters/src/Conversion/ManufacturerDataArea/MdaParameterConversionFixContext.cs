/*
 * Wraps the instrument values that the fix factory inspects when it decides which manufacturer
 * data area conversion fixes apply.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea
{
    public class MdaParameterConversionFixContext
    {
        public DigitalInstrumentValues Values { get; }

        public MdaParameterConversionFixContext(DigitalInstrumentValues values)
        {
            Values = values;
        }
    }
}
