using System;
using System.Collections;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Contains a set of parameter names and their values for a Modeled instrument.
    /// </summary>
    public class ModeledInstrumentValues : InstrumentValues, IInstrumentValuesConvertibleToDigital
    {
        public ModeledInstrumentValues()
        {
        }

        public ModeledInstrumentValues(int capacity) : base(capacity)
        {
        }

        public ModeledInstrumentValues(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ParameterIdentifier, object>> collection) : base(collection)
        {
        }

        /// <summary>
        /// Converts an instance of this type to an instance of the type instance of DigitalInstrumentValues.
        /// </summary>
        /// <returns>An instance of the DigitalInstrumentValues class with the converted values.</returns>
        public DigitalInstrumentValues ToDigitalValues()
        {
            var digitalValues = new DigitalInstrumentValues();

            foreach (var pair in this)
            {
                var acousticV = pair.Value as IAcousticValuePair;
                // Acoustic pairs contribute only their digital value; a failure is rethrown with
                // the key and acoustic value in the message.
                if (acousticV != null)
                {
                    try
                    {
                        digitalValues.Add(pair.Key, acousticV.DigitalValue);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Error converting from Acoustic to Digital for parameter " + pair.Key + ", AcousticValue = " + acousticV.AcousticValue + ", ERROR:  " + ex.Message, ex);
                    }
                }
                else
                {
                    // The first element that can convert a collection decides how the whole
                    // collection becomes digital; other values are copied as they are.
                    var acousticCollection = (pair.Value as IEnumerable)?
                        .OfType<IAcousticValueCollectionConversion>()
                            .FirstOrDefault();

                    // The original collection is passed, not the filtered one, so elements of
                    // other types still reach the converter.
                    if (acousticCollection != null)
                        digitalValues.Add(pair.Key, acousticCollection.ToDigitalCollection(pair.Value));
                    else
                        digitalValues.Add(pair.Key, pair.Value);
                }
            }

            return digitalValues;
        }


        /// <summary>
        /// Converts an instance of this type to an instance of the type instance of AnchoredInstrumentValues.
        /// </summary>
        /// <returns>An instance of the AnchoredInstrumentValues class with the converted values.</returns>
        public AnchoredInstrumentValues ToAnchoredValues()
        {
            var anchoredValues = new AnchoredInstrumentValues();

            foreach (var pair in this)
            {
                var acousticV = pair.Value as IAcousticValuePair;
                if (acousticV != null)
                {
                    // Anchored output keeps the form each pair was anchored on, not always the
                    // digital one.
                    anchoredValues.Add(pair.Key, acousticV.AnchoredValue);
                }
                else
                {
                    var acousticCollection = (pair.Value as IEnumerable)?
                        .OfType<IAcousticValueCollectionConversion>();

                    var translator = acousticCollection?.FirstOrDefault();

                    // Unlike the digital conversion, this passes only the converter-capable
                    // elements; any others are left out.
                    if (translator != null)
                        anchoredValues.Add(pair.Key, translator.ToAnchoredCollection(acousticCollection));
                    else
                        anchoredValues.Add(pair.Key, pair.Value);
                }
            }

            return anchoredValues;
        }

        /// <summary>
        /// Converts an instance of this type to an instance of ReadOnlyModeledInstrumentValues.
        /// </summary>
        /// <returns>An instance of the ReadOnlyModeledInstrumentValues class with the converted values.</returns>
        public ReadOnlyModeledInstrumentValues ToReadOnlyModeledInstrumentValues()
        {
            var readOnlyAcousticValues = new ReadOnlyModeledInstrumentValues();

            foreach (var pair in this)
            {
                var acousticV = pair.Value as IAcousticValuePair;
                if (acousticV != null)
                {
                    readOnlyAcousticValues.Add(pair.Key, acousticV.ToReadOnly());
                }
                else
                {
                    var acousticCollection = (pair.Value as IEnumerable)?
                        .OfType<IAcousticValueCollectionConversion>();

                    var translator = acousticCollection?.FirstOrDefault();

                    // Also passes only the converter-capable elements, so any others are left out.
                    if (translator != null)
                        readOnlyAcousticValues.Add(pair.Key, translator.ToReadOnlyModeledCollection(acousticCollection));
                    else
                        readOnlyAcousticValues.Add(pair.Key, pair.Value);
                }
            }

            return readOnlyAcousticValues;
        }

        /// <summary>
        /// Adds the provided key-value pairs to the ModeledInstrumentValues instance.
        /// Existing values are overwritten. Adding a whole parameter removes its existing single elements;
        /// adding a single element of a parameter that exists as a whole updates that element in place.
        /// </summary>
        /// <param name="other">A Dictionary like collection of parameter names and their values. The values of existing parameters 
        /// will be overwritten.</param>
        public void AddRange(ModeledInstrumentValues other)
        {
            // Runs the base merge rules described in the summary above.
            base.AddRange(other);
        }
    }
}
