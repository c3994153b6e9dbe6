/*
 * These extension methods turn digital, anchored or read-only modeled instrument values into
 * ModeledInstrumentValues. Each one fetches the IAcousticValuePairGenerator component from the
 * model and calls its matching Convert method, leaving non-acoustic parameters in the result.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// Extension Methods to make it easier to get from instrument Values to Modeled Values (AcousticValuePairs)
    /// </summary>
    public static class InstrumentValuesExtensions
    {
        public static ModeledInstrumentValues ToModeledValues(this DigitalInstrumentValues div, IElectroAcousticModel eaModel)
        {
            IAcousticValuePairGenerator generator = eaModel.GetComponent<IAcousticValuePairGenerator>();
            if (generator == null)
            {
                throw new InvalidOperationException("Cannot find a component which implements IAcousticValuePairGenerator.  You are probably missing the Factory which creates this.");
            }
            // The generator first builds and caches translators for any parameters it has not
            // seen, then converts each entry.
            return generator.ConvertDigitalInstrumentValuesToModeled(eaModel, div);
        }

        public static ModeledInstrumentValues ToModeledValues(this AnchoredInstrumentValues uiv,
            IElectroAcousticModel eaModel)
        {
            IAcousticValuePairGenerator generator = eaModel.GetComponent<IAcousticValuePairGenerator>();
            return generator.ConvertAnchoredInstrumentValuesToModeled(eaModel, uiv);
        }

        public static ModeledInstrumentValues ToModeledValues(this ReadOnlyModeledInstrumentValues rmiv,
            IElectroAcousticModel eaModel)
        {
            IAcousticValuePairGenerator generator = eaModel.GetComponent<IAcousticValuePairGenerator>();
            // Throws InvalidOperationException if an entry holds an acoustic value pair but its
            // parameter name has no acoustic definition.
            return generator.ConvertReadOnlyModeledInstrumentValuesToModeled(eaModel, rmiv);
        }
    }
}
