using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// An instrument values bag that is populated by IModels (possibly in different second path processes).
    /// You can *Not* put other types in here. (i.e. raw digital values, such as numero or floats)
    /// They are read-only because a component should not edit the state of the instrument, instead they create and add ChangeStates
    /// to a change collection. That change collection will communicate to the proper place and then the models, in their proper 2nd process will
    /// change the state of the instrument.
    /// </summary>
    public class ReadOnlyModeledInstrumentValues : InstrumentValues, IInstrumentValuesConvertibleToDigital
    {
        public ReadOnlyModeledInstrumentValues()
        {
        }

        public ReadOnlyModeledInstrumentValues(int capacity)
          : base(capacity)
        {

        }

        public ReadOnlyModeledInstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection)
          : base(collection)
        {
        }

        /// <summary>
        /// Convert all values in this set to the physically digital representation.
        /// </summary>
        public DigitalInstrumentValues ToDigitalValues()
        {
            var instrumentValues = new DigitalInstrumentValues();

            foreach (var keyValuePair in this)
            {
                // An acoustic pair is replaced by its digital value alone.
                if (keyValuePair.Value is IReadOnlyAcousticValuePair readOnlyAcousticValuePair)
                {
                    instrumentValues.Add(keyValuePair.Key, readOnlyAcousticValuePair.DigitalValue);
                    continue;
                }

                // This is required for float[] style values for IQRCC.  Float[] gets serialized as an array that can't be
                // cast into an IRQRCC specific type.
                if (keyValuePair.Value is IEnumerable enumerable &&
                    enumerable.OfType<IAcousticValueCollectionConversion>().FirstOrDefault() is IAcousticValueCollectionConversion converter)
                {
                    // The original value is passed, so the converter casts every element, and a
                    // mixed collection will throw.
                    instrumentValues.Add(keyValuePair.Key, converter.ToDigitalCollection(keyValuePair.Value));
                    continue;
                }

                // Anything else is copied through unchanged.
                instrumentValues.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return instrumentValues;
        }

        /// <summary>
        /// Convert all values in this set to the given anchored representation.
        /// </summary>
        public AnchoredInstrumentValues ToAnchoredValues()
        {
            var instrumentValues = new AnchoredInstrumentValues();

            foreach (var keyValuePair in this)
            {
                if (keyValuePair.Value is IReadOnlyAcousticValuePair readOnlyAcousticValuePair)
                {
                    instrumentValues.Add(keyValuePair.Key, readOnlyAcousticValuePair.AnchoredValue);
                    continue;
                }

                // This is required for float[] style values for IQRCC.  Float[] gets serialized as an array that can't be
                // cast into an IRQRCC specific type.
                if (keyValuePair.Value is IEnumerable enumerable &&
                    enumerable.OfType<IAcousticValueCollectionConversion>().FirstOrDefault() is IAcousticValueCollectionConversion converter)
                {
                    // Unlike ToDigitalValues, only the elements that implement the conversion
                    // interface are passed. Other items are dropped before the conversion.
                    instrumentValues.Add(keyValuePair.Key, converter.ToAnchoredCollection(enumerable.OfType<IAcousticValueCollectionConversion>()));
                    continue;
                }

                instrumentValues.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return instrumentValues;
        }

        public void AddRange(ReadOnlyModeledInstrumentValues other)
        {
            base.AddRange(other);
        }
    }
}
