using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// A dictionary of parameter names and values.
    /// </summary>
    [ProtoContract(IgnoreListHandling = true)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXNotCollection]
    public class DigitalInstrumentValues : InstrumentValues, IInstrumentValuesConvertibleToDigital {

        /// <summary>
        /// Each constructor only forwards to InstrumentValues, with an optional converter override.
        /// </summary>
        public DigitalInstrumentValues() { }

        public DigitalInstrumentValues(IInstrumentValuesConverter instrumentValuesConverterOverride) : 
            base(instrumentValuesConverterOverride) {}

        public DigitalInstrumentValues(int capacity) : base(capacity) { }

        public DigitalInstrumentValues(int capacity, IInstrumentValuesConverter instrumentValuesConverterOverride) : 
            base(capacity, instrumentValuesConverterOverride) { }

        public DigitalInstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection) : 
            base(collection) { }

        public DigitalInstrumentValues(IEnumerable<KeyValuePair<ParameterIdentifier, object>> collection,
            IInstrumentValuesConverter instrumentValuesConverterOverride) :
            base(collection, instrumentValuesConverterOverride) {}

        public DigitalInstrumentValues Clone() {
            // Built with the default converter and not with any override on this instance.
            var clone = new DigitalInstrumentValues(Count);

            // Convert to value entities
            var valueEntities = InstrumentValuesConverter.Common.ConvertInstrumentValuesToParameterValueEntities(this);

            // Convert back to TValues type
            InstrumentValuesConverter.Common.ConvertParameterValueEntitiesToInstrumentValues(valueEntities, clone);
            
            return clone;
        }

        public void AddRange(DigitalInstrumentValues other) => base.AddRange(other);

        /// <summary>
        /// Determine this set of values, or elements of this set of values, for the given list of parameters.
        /// </summary>
        /// <param name="parameters">List of requested parameters</param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <returns>A new list instance supplied with the provided parameters that actually exist here.</returns>
        public DigitalInstrumentValues Intersect(IEnumerable<ParameterIdentifier> parameters) {
            var presentParameters = new DigitalInstrumentValues();
            foreach (ParameterIdentifier parameter in parameters) {
                // An exact key match, including the element index, wins over any lookup of the
                // whole parameter.
                if (TryGetValue(parameter, out object value)) {
                    presentParameters.Add(parameter, value!);
                }
                else if (parameter.Element.HasValue) {
                    // If it has an element we should be able to find a list and extract that element
                    if (TryGetValue(new ParameterIdentifier(parameter.Context, parameter.Name), out object entireValue)) {
                        // A stored whole value must be an IList before it can be indexed; other
                        // types throw.
                        if (entireValue is not IList list) {
                            throw new InvalidOperationException(
                                $"DigitalInstrumentValues.Intersect does not support intersecting an LPI parameter of type {entireValue.GetType().Name} with a single element of that parameter: {parameter}");
                        }

                        // An out-of-range element index throws from the list indexer. A parameter
                        // that appears twice in the request throws from Add on the duplicate key.
                        presentParameters.Add(parameter, list[parameter.Element.Value]!);
                    }
                }
                else {
                    // Find any keys that are elements of the same parameter being requested
                    foreach (ParameterIdentifier key in Keys) {
                        // A request without an element pulls in every stored per-element key of
                        // the same parameter.
                        if (key.Element.HasValue && key.Context == parameter.Context && key.Name == parameter.Name) {
                            presentParameters.Add(key, this[key]);
                        }
                    }
                }
            }

            return presentParameters;
        }

        /// <summary>
        /// Determines which parameters are in this set of values, but are NOT in the provided
        /// parameters list.
        /// </summary>
        /// <param name="parameters">Parameters to remove/exclude from the values list.</param>
        /// <returns>A new list instance supplied with the provided parameters that actually exist here.</returns>
        public DigitalInstrumentValues Except(IEnumerable<ParameterIdentifier> parameters) {
            // Copies this collection, so removing entries never changes the original.
            var presentParameters = new DigitalInstrumentValues(this);
            foreach (var parameter in parameters) {
                if (ContainsKey(parameter)) {
                    presentParameters.Remove(parameter);
                }
            }

            return presentParameters;
        }

        /// <summary>
        /// Returns this same instance, not a copy.
        /// </summary>
        public DigitalInstrumentValues ToDigitalValues() => this;
    }
}
