/*
 * Rounds digital instrument values to what the parameter definitions can hold and reports each
 * parameter's raw quantum value. Both operations translate the caller's identifiers into simple
 * mapped parameters: QuantizeValues serializes the values, and GetQuantumValues normalizes the
 * names. Each simple parameter is handled through the first key of its mirrored pair and the
 * definition storage. The result is then deserialized back to the identifiers the caller asked
 * for. IsParameterQuantizable reports whether every parameter an identifier normalizes to has a
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using InstrumentValues = PRINOZO.Common.ComponentFramework.Data.InstrumentValues;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public class DigitalParameterValuesQuantizer : IDigitalParameterValuesQuantizer
    {
        public DigitalParameterValuesQuantizer(IParameterMap parameterMap, IInstrumentValueTranslator customTranslations, IParameterDefinitionStorage definitionStorage,
                                               Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> additionalParameterReader)
        {
            _parameterMap = parameterMap.ThrowIfNull(nameof(parameterMap));
            _definitionStorage = definitionStorage.ThrowIfNull(nameof(definitionStorage));
            _customTranslations = customTranslations.ThrowIfNull(nameof(customTranslations));
            _additionalParameterReader = additionalParameterReader.ThrowIfNull(nameof(additionalParameterReader));
        }

        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
        {
            // A null input yields null rather than an exception.
            if(parameterValues == null) return null;

            var serialized = _customTranslations.SerializeCustomParameters(parameterValues, arg => _additionalParameterReader(arg));
            var quantized = new DigitalInstrumentValues();

            foreach(var value in serialized)
            {
                // Only the first key of the pair is used. Enumerable.First throws
                // InvalidOperationException if the pair enumerates no keys, and the map indexer
                // throws ArgumentException if the identifier is unmapped.
                var key = _parameterMap[value.Key].First();
                var result = _definitionStorage.QuantizeValue(key, value.Value);

                quantized[value.Key] = result;
            }

            // Passing the original identifiers lets deserialization rebuild the caller's custom
            // parameters from the quantized simple ones.
            var names = new HashSet<ParameterIdentifier>(parameterValues.Keys);

            return _customTranslations.DeserializeCustomParameters(quantized, names);
        }

        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            // A null input yields null rather than an exception.
            if(parameterIdentifiers == null) return null;

            var names = new HashSet<ParameterIdentifier>(parameterIdentifiers);
            var normalized = _customTranslations.NormalizeParameters(names);
            var quantum = new DigitalInstrumentValues();

            foreach(var identifier in normalized)
            {
                var key = _parameterMap[identifier].First();
                var definition = _definitionStorage.DefinitionFor(key);

                // Add throws ArgumentException if normalization yields the same identifier twice.
                quantum.Add(identifier, definition.RawQuantumValue);
            }

            return _customTranslations.DeserializeCustomParameters(quantum, names);
        }

        /// <summary>
        /// The method group binds to Contains(ParameterIdentifier). Enumerable.All returns true
        /// when normalization yields no parameters.
        /// </summary>
        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier) => 
            _customTranslations.NormalizeParameters(new[] { parameterIdentifier }).All(_parameterMap.Contains);

        private readonly IParameterMap _parameterMap;
        private readonly IInstrumentValueTranslator _customTranslations;
        private readonly IParameterDefinitionStorage _definitionStorage;
        private readonly Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> _additionalParameterReader;
    }
}
