/*
 * Expands multi-element parameters into one entry per element. Each requested identifier that has
 * an element and a context other than "Manufacturer" is reduced to a base identifier without an
 * element, and duplicates collapse so each base is handled once. A base's stored value must be a
 * list of bool, int, double or string, chosen by the type of its indexer. Every item in that list
 * is added under the base context and name with its position as the element number. Bases missing
 * from the stored set are skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public class PiccoloMultiElementParameterInitialValueProvider : IInitialParameterValueProvider
    {
        private readonly AnchoredInstrumentValues _psmInitialParameterValues;

        public PiccoloMultiElementParameterInitialValueProvider(AnchoredInstrumentValues psmInitialParameterValues)
        {
            this._psmInitialParameterValues = psmInitialParameterValues.ThrowIfNull("psmInitialParameterValues");
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            ModeledInstrumentValues modeledInstrumentValues = new ModeledInstrumentValues();
            this.FillInstrumentValuesFromMultiElementParameters(parameterIdentifiers, modeledInstrumentValues);
            return modeledInstrumentValues;
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            DigitalInstrumentValues digitalInstrumentValues = new DigitalInstrumentValues();
            this.FillInstrumentValuesFromMultiElementParameters(parameterIdentifiers, digitalInstrumentValues);
            return digitalInstrumentValues;
        }

        private void FillInstrumentValuesFromMultiElementParameters(System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, InstrumentValues instrumentValues)
        {
            // Example: requests Gain[0], Gain[2] and Gain[2] give one base, Gain; if its stored
            // list has four items, Gain[0] to Gain[3] are all added, including unrequested
            // elements.
            ParameterIdentifier[] baseParameterIdentifiers = (from a in parameterIdentifiers
                where a.Element.HasValue && a.Context != "Manufacturer"
                select new ParameterIdentifier(a.Context, a.Name)).ToHashSet().ToArray();
            foreach (ParameterIdentifier parameterIdentifier in baseParameterIdentifiers)
            {
                if (!this._psmInitialParameterValues.ContainsKey(parameterIdentifier))
                {
                    continue;
                }
                object multiElementValue = this._psmInitialParameterValues[parameterIdentifier];
                // Reflection finds the property named "Item", the indexer, and its type picks the
                // cast below; First throws if the value has no such property.
                Type propertyType = multiElementValue.GetType().GetProperties().First((System.Reflection.PropertyInfo a) => a.Name == "Item")
                    .PropertyType;
                List<object> elementValues = new List<object>();
                if (propertyType == typeof(bool))
                {
                    elementValues = ((IList<bool>)multiElementValue).Select((bool a) => (object)a).ToList();
                }
                else if (propertyType == typeof(int))
                {
                    elementValues = ((IList<int>)multiElementValue).Select((int a) => (object)a).ToList();
                }
                else if (propertyType == typeof(double))
                {
                    elementValues = ((IList<double>)multiElementValue).Select((double a) => (object)a).ToList();
                }
                else
                {
                    // Other element types stop with an exception naming the type. Each cast to
                    // IList<T> throws InvalidCastException if the value does not implement that
                    // interface.
                    if (!(propertyType == typeof(string)))
                    {
                        throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Type {0} is not supported in multi-element parameter initial value provider.", propertyType));
                    }
                    elementValues = ((IList<string>)multiElementValue).Select((string a) => (object)a).ToList();
                }
                // Indices run from zero to the item count minus one, so an empty list adds
                // nothing.
                for (int index = 0; index < elementValues.ToArray().Length; index++)
                {
                    object value = elementValues.ElementAt(index);
                    ParameterIdentifier key = new ParameterIdentifier(parameterIdentifier.Context, parameterIdentifier.Name, index);
                    instrumentValues.Add(key, value);
                }
            }
        }
    }
}
